/*
 * String constants for cookie names, push-service identifiers, URL fragments and notification tag
 * prefixes, referenced by name so that the code on both sides of a connection agrees on the exact
 * text.
 */
namespace Ralletix.Mobile.Shared
{
	public class Constants
	{
		//cookies
		public const string UsingAppCookieName = "usingApp";
		public const string DeviceGuidCookieName = "deviceGuid";
		public const string DeviceBiometricsAvailableCookieName = "biometrics";
		public const string DeviceScannerAvailable = "scanner";

		public class OSType
		{
			/// <summary>
			/// These are the push-service identifiers gcm, apns and wns rather than OS names, so
			/// code that compares against these constants must use these exact strings.
			/// </summary>
			public const string Android = "gcm";
			public const string Apple = "apns";
			public const string Windows = "wns";
		}

		public class URLComponents
		{
			public const string Prefix = "https://";
			public const string Suffix = ".intranet-host.example";
			public const string AppActionProtocol = "app://";
			public const string AppDownloadPrefix = AppActionProtocol + "download/";
			public const string AppFingerprintPrefix = AppActionProtocol + "fingerprint/";
			public const string AppBarcodePrefix = AppActionProtocol + "barcode/";
			public const string AppBarcodeCommand = AppBarcodePrefix + "{0}/{1}";
			public const string AppInstigationScheme = "com.lornelia.oak.mobile://";
			public const string JavaScriptCommandPrefix = "js/";
			/// <summary>
			/// For example, string.Format(JavaScriptCommand, "x") gives js/x.
			/// </summary>
			public const string JavaScriptCommand = JavaScriptCommandPrefix + "{0}";
		}

		public class NotificationTopics
		{
			public const string UserTagPrefix = "user-";
			public const string DeviceTagPrefix = "device-";
			public const string GlobalTopic = "global";
		}
	}
}
