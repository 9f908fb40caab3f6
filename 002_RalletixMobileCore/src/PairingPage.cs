/*
 * Abstract base for the pairing screens. It adds a Help toolbar item that pushes HelpScreen, keeps
 * the PrimaryView and a PairingController, and creates the PageLayout that subclasses fill. It
 * also offers loader toggling and alerts for revocation or errors. At the root of navigation, a
 * back press broadcasts "CloseApp".
 */
using System;

using Xamarin.Forms;
using Ralletix.Mobile.Core.Language;
using Ralletix.Mobile.Core.Extensions;
using Ralletix.Mobile.Core.Pages;

namespace Ralletix.Mobile.Core
{
	public abstract class PairingPage : GradientContentPage {
		protected LoadingPage _loadingPage;
		protected PairingController _pairingController;
		protected PrimaryView _mainView;
		protected StackLayout _allInputLayout;
		protected PageLayout _layout;

		protected PairingPage(PrimaryView mainView) {
			NavigationPage.SetHasNavigationBar(this, true);
			this.ToolbarItems.Add(new ToolbarItem(Strings.HelpLink.ToUpper(), null, () =>
			{
				this.HelpLabelClicked();
			}));
			this._mainView = mainView;

			_pairingController = new PairingController();

			_layout = new PageLayout(false);
		}

		public void ShowMessages(bool manuallyRevoked, string errorMessage = null)
		{
			// A revocation notice takes precedence and ignores errorMessage. Both flags are
			// cleared afterwards, so the notice appears once.
			if (Settings.AccessWasRevoked || Settings.RevokedViaNotification)
			{
				try
				{
					// The wording depends on whether the user unpaired manually or access was
					// revoked.
					string message = manuallyRevoked ? Strings.ManualRevokeSuccess : Strings.AccessWasRevoked;
					// Not awaited, so the flags below are cleared right away.
					DisplayAlert("Oak", message, Strings.OK);
				}
				catch (Exception)
				{
				}
				Settings.AccessWasRevoked = false;
				Settings.RevokedViaNotification = false;
				return;
			}

			if (!string.IsNullOrEmpty(errorMessage))
			{
				DisplayAlert("Oak", errorMessage, Strings.OK);
			}
		}

        protected async void HelpLabelClicked() {
            try {
                await this.Navigation.PushAsync(new HelpScreen(), false);
            }
            catch (Exception e) {
                string x = e.Message;
            }
        }

        public async void StartLoader()
		{
			this._layout.ToggleLoader(true);
		}
		public async void StopLoader()
		{
			this._layout.ToggleLoader(false);
		}

		protected override bool OnBackButtonPressed()
		{
			// More than one page in the stack means there is a page to pop back to. Otherwise a
			// "CloseApp" message goes out through MessagingCenter to any subscriber.
			if (Navigation.NavigationStack.Count > 1)
			{
				return base.OnBackButtonPressed();
			}
			MessagingCenter.Send<PairingPage>(this, "CloseApp");

			return false;
		}
	}
}
