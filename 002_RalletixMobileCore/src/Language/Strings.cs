/*
 * Holds every user-facing text of the app as an English constant, grouped in one class so that
 * wording lives in one place. Being const, the values are compiled into the code that uses them.
 * Some texts name others: the help text refers to buttons by their labels, and the login button
 * has a format slot.
 */
namespace Ralletix.Mobile.Core.Language
{
	/// <summary>
	/// The app's texts, in English.
	/// </summary>
	public static class Strings
	{
		public const string AccessWasRevoked = "This device's access to the intranet has been revoked. Pair it again to continue.";
		public const string Cancel = "Cancel";
		public const string CodeInputPlaceholder = "Code";
		public const string FilePickerExceptionText = "The chosen file could not be attached.";
		public const string GettingNotificationReference = "Opening notification...";
		public const string HelpLink = "Help";
		/// <summary>
		/// HTML markup, so it must go to a view that renders HTML. The bold button names here
		/// repeat QRCodeButton, NoQRButton and UnpairDeviceControl, so changing those labels means
		/// changing this text too.
		/// </summary>
		public const string HelpTextHtml = "<h1>Pairing this device</h1><p>Sign in to your intranet on a computer and open <b>My devices</b>. Choose <b>Pair a device</b> to see a QR code and a pairing code.</p><p>Tap <b>Scan QR code</b> and point the camera at the QR code, or tap <b>I can't scan a code</b> and type your intranet's address and the pairing code.</p><p>Once paired, the app signs you in to your intranet. To remove the device, choose <b>Unpair</b> on the login screen.</p>";
		public const string InitialisingApp = "Starting...";
		/// <summary>
		/// Shown on the login page when access validation reports the IP as blocked.
		/// </summary>
		public const string IpBlocked = "Access from your current network is blocked by your intranet.";
		public const string Loading = "Loading...";
		public const string LoggingYouIn = "Logging you in...";
		public const string LoggingYouOut = "Logging you out...";
		/// <summary>
		/// {0} takes the tenant name through string.Format, e.g. a tenant named "Intranet" gives
		/// "Log in to Intranet". Use the other text when there is no name.
		/// </summary>
		public const string LoginButtonWithTenantName = "Log in to {0}";
		public const string LoginButtonWithoutTenantName = "Log in";
		public const string LoginPage_CheckingAccess = "Checking access...";
		public const string ManualButton = "Pair device";
		public const string ManualPageText = "Enter your intranet's address and the pairing code shown on the intranet.";
		public const string ManualPairingPageTitle = "Pair manually";
		public const string ManualRevokeSuccess = "This device has been unpaired.";
		public const string NoQRButton = "I can't scan a code";
		public const string OK = "OK";
		public const string Or = "or";
		public const string PairingDevice = "Pairing device...";
		/// <summary>
		/// Also shown on the login page when validation reports the app as disabled.
		/// </summary>
		public const string PairingError_AppDisabled = "The mobile app is not enabled on this intranet.";
		public const string PairingError_NoToken = "The pairing code is not valid.";
		public const string PairingError_NoUser = "No user was found for this pairing code.";
		public const string PairingError_TokenTimeout = "The pairing code has expired. Create a new one on the intranet.";
		public const string PairingError_UserDeleted = "Your user account has been deleted.";
		/// <summary>
		/// Also used when validation reports a disabled user.
		/// </summary>
		public const string PairingError_UserDisabled = "Your user account is disabled.";
		public const string PairingError_UserPermission = "You do not have permission to use the mobile app.";
		public const string PairingInvalidCode = "Please enter the pairing code.";
		public const string PairingInvalidUrl = "Please enter your intranet's address.";
		public const string PairingNoAccessGuid = "The intranet did not grant access to this device.";
		public const string PairingPageTitle = "Pair device";
		public const string ProcessingCode = "Processing code...";
		public const string QRCodeButton = "Scan QR code";
		public const string QRPageText = "Scan the QR code shown on your intranet to pair this device.";
		/// <summary>
		/// Shown after any validation failure not matched to its own text, including an unreachable
		/// server.
		/// </summary>
		public const string ThereWasAnErrorWhenContactingTheServer = "There was an error when contacting the server.";
		public const string ThisDeviceIsNotSupported = "This device is not supported.";
		public const string UnpairDeviceControl = "Unpair";
		public const string UnpairDeviceDialogText = "Remove this device's access to the intranet?";
		public const string UnpairDeviceDialogTitle = "Unpair device";
		/// <summary>
		/// Shown on the loading page while RevokeAccess runs.
		/// </summary>
		public const string UnpairingDevice = "Unpairing device...";
		public const string UrlInputLabel = "Address";
		public const string WelcomeMessageWithoutName = "Welcome back";
	}
}
