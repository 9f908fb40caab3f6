/*
 * Login screen for a device that is already paired. It fills the welcome text, the upper-cased
 * user name and the login button label from stored Settings. Logging in and unpairing are both
 * handed to PrimaryView. ShowAlert suppresses repeated alerts using two fields, and both the login
 * and the confirmed-unpair actions reset one of them.
 */
using System;
using Xamarin.Forms;
using Ralletix.Mobile.Core.Extensions;
using Ralletix.Mobile.Shared;
using Ralletix.Mobile.Core.Language;

namespace Ralletix.Mobile.Core
{
	public class LoginPage : GradientContentPage {
		private PairingController _pairingController;
		private Label _welcomeMessage;
		private Label _userNameLabel;
		private Button _loginButton;
		private PrimaryView _mainView;
		private PageLayout _layout;
		/// <summary>
		/// Last message shown. An identical message is never shown twice in a row, even after the
		/// gate flag is reset.
		/// </summary>
		private string _latestMsg = string.Empty;
		/// <summary>
		/// Set when an alert opens and not cleared when it closes; only the login and
		/// confirmed-unpair actions clear it. For example, after ShowAlert("A"), a call to
		/// ShowAlert("B") is ignored until a login. After that, ShowAlert("A") is still ignored
		/// because _latestMsg is "A".
		/// </summary>
		private bool _showingAlert;

		public LoginPage(PrimaryView mainView) {
			NavigationPage.SetHasNavigationBar(this, true);
			this._mainView = mainView;

			var mainDTO = new LoggedInPageDTO();

			if (!string.IsNullOrEmpty(Settings.LoginLogoUrl)) {
				mainDTO.LogoUrl = Settings.LoginLogoUrl;
			}

			if (!string.IsNullOrEmpty(Settings.TenantName)) {
				mainDTO.TenantName = Settings.TenantName;
			}

			if (!string.IsNullOrEmpty(Settings.UserName)) {
				mainDTO.UserName = Settings.UserName;
			}

			this._pairingController = new PairingController();
			this.Title = "Oak Intranet";
			this.ToolbarItems.Add(new ToolbarItem(Ralletix.Mobile.Core.Language.Strings.UnpairDeviceControl, null, () =>
{
	this.DesyncButtonClick();
}));

			_layout = new PageLayout(true);

			// Falls back to an empty label when no name is stored; otherwise the name is
			// upper-cased for display.
			string userName = string.IsNullOrEmpty(Settings.UserName) ? string.Empty : Settings.UserName.ToUpper();

			this._welcomeMessage = new Label() {
				Style = App.Styles.LoginPageWelcomeMessageStyle,
				Text = Strings.WelcomeMessageWithoutName
			};

			_layout.TextWrapper.Children.Add(_welcomeMessage);

			this._userNameLabel = new Label() {
				Style = App.Styles.LoginPageUserNameMessageStyle,
				Text = userName,
			};

			_layout.TextWrapper.Children.Add(_userNameLabel);

			var inputLayout = new StackLayout() {
				VerticalOptions = LayoutOptions.EndAndExpand,
			};

			// With a stored tenant name, the name is put into the format string; otherwise a fixed
			// label is used.
			string loginName = string.IsNullOrEmpty(Settings.TenantName) ? Strings.LoginButtonWithoutTenantName : string.Format(Strings.LoginButtonWithTenantName, Settings.TenantName);

			this._loginButton = new Button()
			{
				Text = loginName,
				Style = App.Styles.wizardButtonStyle
			};

			this._loginButton.Clicked += LoginButtonClick;

			inputLayout.Children.Add(_loginButton);
			_layout.ContentLayout.Children.Add(inputLayout);

			Content = _layout;
		}

		/// <summary>
		/// async void, so the empty catch keeps a failing dialog from escaping to the caller.
		/// </summary>
		public async void ShowAlert(string msg) {
			try {
				if (!string.IsNullOrEmpty(msg) && !_showingAlert && _latestMsg != msg) {
					_latestMsg = msg;
					_showingAlert = true;
					await DisplayAlert("Oak", msg, Strings.OK);
				}
			}
			catch (Exception) {
			}
		}

		private async void LoginButtonClick(object sender, EventArgs args)
		{
			LoginButtonClick();
		}

		/// <summary>
		/// Clears the alert gate and App.initialiseLoginFinished before PrimaryView takes over the
		/// login flow.
		/// </summary>
		private async void LoginButtonClick()
		{
			_showingAlert = false;
			App.initialiseLoginFinished = false;
			this._mainView.LoginPageCompleted();
		}

		private async void DesyncButtonClick()
		{
			// Unpairs only when the OK button is chosen. Cancel makes DisplayAlert return false
			// and nothing happens.
			if (await base.DisplayAlert(Strings.UnpairDeviceDialogTitle, Strings.UnpairDeviceDialogText, Strings.OK, Strings.Cancel))
			{
				this._showingAlert = false;
				this._mainView.ManuallyUnpair();
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning false leaves the back press to the default platform handling.
			return false;
		}
	}
}
