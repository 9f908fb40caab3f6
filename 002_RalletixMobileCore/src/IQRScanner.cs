using Ralletix.Mobile.Core.Extensions;
using Ralletix.Mobile.CustomViews;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace Ralletix.Mobile.Core
{
    /// <summary>
    /// Platform QR scanning, given the pairing page and the main view.
    /// </summary>
    public interface IQRScanner
    {
        void Scan(ScanningPairingPage pairingPage, PrimaryView mainView);       
    }
}
