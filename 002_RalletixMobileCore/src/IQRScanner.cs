using Ralletix.Mobile.Core.Extensions;
using Xamarin.Forms;
using ZXing;

namespace Ralletix.Mobile.Core
{
    /// <summary>
    /// Contract that starts a QR scan, given the pairing page and primary view it reports to.
    /// </summary>
    public interface IQRScanner
    {
        void Scan(ScanningPairingPage pairingPage, PrimaryView mainView);       
    }
}
