/*
 * First pairing screen: explanatory text and two buttons. One button starts the platform QR
 * scanner service, and the other pushes ManualPairingPage. The camera access check runs each time
 * the page appears, before the base handling. The scanner receives both this page and the main
 * view.
 */
using System;

using Xamarin.Forms;
using Ralletix.Mobile.Core.Language;
using Ralletix.Mobile.Core.Extensions;
using Ralletix.Mobile.Core.DTOs;
using Ralletix.Mobile.Shared;

namespace Ralletix.Mobile.Core {
    public class ScanningPairingPage : PairingPage {

        public ScanningPairingPage(PrimaryView mainView)
            : base(mainView) {

            Title = Strings.PairingPageTitle.ToUpper();

            // EndAndExpand pushes the button group to the bottom of the content area.
            _allInputLayout = new StackLayout {
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            var codeText = new Label() {
                Style = App.Styles.PageTextStyle,
                Text = Strings.QRPageText,
            };

            _layout.TextWrapper.Children.Add(codeText);

            var qrCodeButton = new Button() {
                Text = Strings.QRCodeButton,
                Style = App.Styles.wizardButtonStyle,
            };

            qrCodeButton.Clicked += ScanCode;

            _allInputLayout.Children.Add(qrCodeButton);

            // Only a style is set here; no text is assigned.
            var orLabel = new Label() {
                Style = App.Styles.OrTextStyle,
            };

            _allInputLayout.Children.Add(orLabel);

            var manualButton = new Button() {
                Text = Strings.NoQRButton,
                Style = App.Styles.wizardButtonStyle,
            };

            manualButton.Clicked += ShowManual;

            _allInputLayout.Children.Add(manualButton);

            _layout.ContentLayout.Children.Add(_allInputLayout);

            Content = _layout;
        }

        protected override void OnAppearing() {
            var camera = DependencyService.Get<ICameraDetector>();
            // Called on every appearance. Its return value is not used here.
            camera.HasAccessToCamera();
            base.OnAppearing();
        }

        private async void ScanCode(object sender, EventArgs args) {
            try {
                // Exceptions are swallowed, including one from a missing scanner registration, so
                // the button then does nothing.
                DependencyService.Get<IQRScanner>().Scan(this, this._mainView);
            }
            catch (Exception) {
            }
        }

        private async void ShowManual(object sender, EventArgs args) {
            try {
                // The second argument false turns off the push animation, and ManualPairingPage
                // gets isMainMethod as false.
                await Navigation.PushAsync(new ManualPairingPage(_mainView, false), false);
            }
            catch (Exception) {
            }
        }
    }
}
