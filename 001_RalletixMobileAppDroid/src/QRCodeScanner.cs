/*
 * Runs a QR-only camera scan for pairing through ZXing, with a custom overlay whose Cancel button
 * calls CancelScan. Scan marks pairing as in progress and starts the page's loader. When the scan
 * task completes, the outcome is handled on the main thread: a code goes to
 * mainView.ProcessScannedCode, while a null result, as after a cancel, resets the flag and stops
 * the loader.
 */
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Ralletix.Mobile.Core;
using Ralletix.Mobile.Core.Extensions;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using Button = Android.Widget.Button;
using Color = Android.Graphics.Color;
using RelativeLayout = Android.Widget.RelativeLayout;

[assembly: Xamarin.Forms.Dependency(typeof(Ralletix.Mobile.App.Droid.QRCodeScanner_Android))]
namespace Ralletix.Mobile.App.Droid
{
    public class QRCodeScanner_Android : IQRScanner
    {
        /// <summary>
        /// Scanner from the most recent Scan call, which CancelScan acts on.
        /// </summary>
        MobileBarcodeScanner _scanner;

        public QRCodeScanner_Android()
        {
        }

        public void Scan(ScanningPairingPage pairingPage, PrimaryView mainView)
        {
            Settings.PairingInProgress = true;

            pairingPage.StartLoader();

            var options = new MobileBarcodeScanningOptions{
                PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE }
            };

            _scanner = new MobileBarcodeScanner();
            _scanner.UseCustomOverlay = true;
            _scanner.CustomOverlay = new ZxingOverlayView(Forms.Context, this);

            // The continuation runs off the UI thread, so its work is marshalled back to the main
            // thread.
            _scanner.Scan(options).ContinueWith(t =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Cancel is called on every outcome, before the result is read.
                    _scanner.Cancel();
                    var result = t.Result;
                    if (result != null)
                    {
                        // The pairing flag and loader are left unchanged on this path.
                        mainView.ProcessScannedCode(result);
                    }
                    else
                    {
                        Settings.PairingInProgress = false;
                        pairingPage.StopLoader();
                    }
                });
            });
        }

        public async void CancelScan()
        {
            _scanner.Cancel();
        }
    }

    public class ZxingOverlayView : RelativeLayout
    {
        QRCodeScanner_Android _scanner;
        Context _context;

        public ZxingOverlayView(Context context, QRCodeScanner_Android scanner) : base(context)
        {
            _scanner = scanner;
            _context = context;

            SetPadding(5, 5, 5, 5);

            var cancelQrCodeButton = new Button(_context);
            cancelQrCodeButton.Text = Core.Language.Strings.Cancel;
            cancelQrCodeButton.SetTextColor(Color.White);
            cancelQrCodeButton.SetBackgroundColor(Color.ParseColor(Styles.BackgroundColorHex));
            cancelQrCodeButton.SetPadding(5, 5, 5, 5);
            cancelQrCodeButton.Right = 5;
            cancelQrCodeButton.Top = 5;
            cancelQrCodeButton.Click += (sender, e) =>
            {
                scanner.CancelScan();
            };

            // With AlignParentRight, the button sits in the overlay's top right corner, inside its
            // 5-pixel padding.
            RelativeLayout.LayoutParams rl = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            rl.AddRule(LayoutRules.AlignParentRight);
            AddView(cancelQrCodeButton, rl);
        }
    }
}
