/*
 * Hosts the Forms application in a single-instance activity. OnCreate shows a splash theme, loads
 * Core.App, sets up keyboard resizing, the status bar and the barcode scanner, then passes any
 * extras or data on the launch intent to OnNewIntent, which also receives later intents and routes
 * deep links, revoke requests and tapped notifications to static Core.App methods. The static
 * Running flag lets NotificationListenerService choose between revoking at once and leaving a flag
 * for later.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using HockeyApp.Android;
using HockeyApp.Android.Metrics;
using Newtonsoft.Json;
using Ralletix.Mobile.Core;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms.Android;
using Application = Android.App.Application;
using ActivityManager = Android.App.ActivityManager;

namespace Ralletix.Mobile.App.Droid
{
	[Activity(Name= "com.lornelia.mobile.oak.android.MainActivity",
		LaunchMode = LaunchMode.SingleInstance,
		Theme = "@style/MainTheme.Base",
		MainLauncher = true,
		ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
		WindowSoftInputMode = SoftInput.AdjustResize)]
	public class MainActivity : FormsAppCompatActivity
	{

		/// <summary>
		/// True from OnStart or OnPostResume until OnStop. When a revoke message arrives,
		/// NotificationListenerService calls Core.App.RevokeFromNotification if this is true, and
		/// otherwise sets Settings.RevokedFromNotificationNotForeground.
		/// </summary>
		public static bool Running = false;
		Core.App _app;
		private bool RunningNewIntent;

		protected override void OnStart()
		{
			base.OnStart();
			Running = true;
		}
		
		protected override void OnCreate(Bundle bundle)
		{
			// The splash theme is applied before base.OnCreate so it covers startup; the real
			// theme is set again once the app is loaded.
			Window.SetSoftInputMode(SoftInput.AdjustResize);
			SetTheme(Resource.Style.MainTheme_Splash);

			try
			{
				Log.Debug("Oak - MainActivity", "Starting");

				// Both layout resources are assigned before base.OnCreate, as
				// FormsAppCompatActivity expects.
				FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
				FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

				// A "CloseApp" message sent by a PairingPage finishes this activity through
				// OnCloseAppMessage.
				Xamarin.Forms.MessagingCenter.Subscribe<PairingPage>(this, "CloseApp", OnCloseAppMessage);

				base.OnCreate(bundle);

				Forms.Init(this, bundle);

				_app = new Core.App();
				LoadApplication(_app);
				SetTheme(Resource.Style.MainTheme_Base);

				// Makes the Forms application resize its content for the soft keyboard, matching
				// the AdjustResize mode set on the window.
				Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(
					Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(),
					Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);

				if ((int)Build.VERSION.SdkInt >= 21)
				{
					Window.DecorView.SystemUiVisibility = StatusBarVisibility.Visible;
					// Zeroes the base class's private _statusBarHeight field by reflection; when
					// the field isn't found, m is null and the step is skipped.
					System.Reflection.FieldInfo m = typeof(FormsAppCompatActivity).GetField("_statusBarHeight", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
					if (m != null) m.SetValue(this, 0);

					Window.SetStatusBarColor(new Android.Graphics.Color(45, 45, 45));
				}

				// The scanner is initialised here, before QRCodeScanner_Android can start a scan.
				ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);
				ZXing.Net.Mobile.Forms.Android.Platform.Init();

				// Any extras or a data string on the launch intent send it through OnNewIntent,
				// the same path intents take when the single instance is already running.
				// OnNewIntent ignores intents that match none of its cases.
				bool fromNotification = false;
				if (Intent.Extras != null) 
					fromNotification = true;

				if (Intent.DataString != null) 
					fromNotification = true;

				if (fromNotification)
				{
					OnNewIntent(Intent);
				}

				Log.Debug("Oak - MainActivity", "Finished Starting");

				AskForPermissions();


			}
			catch (Exception)
			{
				throw;
			}
		}

		private void AskForPermissions()
		{
			if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
			{
				ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.WriteExternalStorage }, WRITE_EXTERNAL_STORAGE_REQUEST_CODE);
			}
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			// Only a file chooser result with a pending callback is handled here; everything else
			// goes back to the base class. A cancelled chooser (no data) answers the callback with
			// null, so the web view can open the chooser again.
			if (requestCode != FILECHOOSER_RESULTCODE || mUploadMessage == null)
			{
				base.OnActivityResult(requestCode, resultCode, data);
				return;
			}
			try
			{
				mUploadMessage.OnReceiveValue(WebChromeClient.FileChooserParams.ParseResult((int)resultCode, data));
			}
			catch (Exception)
			{
				Toast.MakeText(Forms.Context, Core.Language.Strings.FilePickerExceptionText, ToastLength.Long).Show();
			}

			// Cleared so the callback is answered only once; a later result with code 1 then goes
			// to the base class.
			mUploadMessage = null;
		}

		private void OnCloseAppMessage(PairingPage page)
		{
			Finish();
		}

		private const int WRITE_EXTERNAL_STORAGE_REQUEST_CODE = 100;
		/// <summary>
		/// The web view's pending file-chooser callback. FILECHOOSER_RESULTCODE is the request code
		/// the chooser must be started with for its result to reach this callback.
		/// </summary>
		public IValueCallback mUploadMessage;
		public static int FILECHOOSER_RESULTCODE = 1;

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			// Every request code except the storage one is forwarded to PermissionsHandler.
			if (requestCode != WRITE_EXTERNAL_STORAGE_REQUEST_CODE)
			{
				PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			}
		}

		/// <summary>
		/// A deep link in the data string takes priority over extras, and intents marked
		/// fromService are skipped. Among the extras, revoke is checked first, then groupId before
		/// guid, because a grouped notification's intent carries both. For example, an intent with
		/// groupId and guid runs only NavigateToGroupNotification.
		/// </summary>
		protected override void OnNewIntent(Intent intent)
		{
			if (!string.IsNullOrEmpty(intent.DataString))
			{
				Core.App.ProcessDeepLink(intent.DataString);
			}
			else if(intent.Extras != null && !intent.GetBooleanExtra("fromService", false))
			{
				if (intent.GetBooleanExtra("revoke", false))
				{
					Core.App.RevokeAccess(true);
				}
				else if (intent.Extras.ContainsKey("groupId")) //group notification
				{
					var groupId = intent.Extras.GetString("groupId");
					var groupType = intent.Extras.GetInt("groupType");
					var guid = intent.Extras.GetString("guid");

					Core.App.NavigateToGroupNotification(groupId, groupType, guid);
				}
				else if (intent.Extras.ContainsKey("guid")) //single notification
				{
					var obj = intent.Extras.Get("guid");

					if (obj != null)
					{
						Core.App.NavigateToNotification(obj.ToString());
					}
				}
			}
		}
		protected override void OnPostResume()
		{
			base.OnPostResume();

			Running = true;

			// The app is initialised again only while it is still initialising and no notification
			// navigation is under way.
			if (!Core.App.NavigatingToNotification)
			{
				if (Core.App.IsInitialising)
				{
					_app.Initialise();
				}
			}
		}

		protected override void OnStop()
		{
			base.OnStop();
			Running = false;
		}

		protected override void OnResume()
		{
			base.OnResume();

			// The metrics and crash managers are registered again on every resume.
			MetricsManager.Register(Application, "HOCKEYAPP_APP_ID");

			CrashManager.Register(this, "HOCKEYAPP_APP_ID");
		}
	}
}
