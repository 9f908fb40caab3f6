// Stand-in for Mono.Android's Android.App and Android.Support.V4: activities, services, the
// notification tray, the activity manager and the download manager, backed by Phone.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Service.Notification;
using AndroidStub;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Name { get; set; }
		public Android.Content.PM.LaunchMode LaunchMode { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public Android.Views.SoftInput WindowSoftInputMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; private set; }
	}

	public enum Result { Canceled = 0, Ok = -1 }

	public class Application : ContextWrapper
	{
		internal static readonly Application Instance = new Application();
	}

	public class Activity : ContextWrapper
	{
		public Intent Intent { get; set; }
		public Android.Views.Window Window { get; } = new Android.Views.Window();
		public Application Application { get { return Application.Instance; } }

		/// <summary>
		/// Only prints the theme's resource name, whereas the real Activity.SetTheme applies the
		/// theme to the activity's views.
		/// </summary>
		public virtual void SetTheme(int resId) { Phone.Print("theme: " + Phone.ResourceName(resId)); }
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPostResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
		public virtual void OnBackPressed() { Finish(); }

		public void Finish() { Phone.Finish(this); }
		public void StartActivityForResult(Intent intent, int requestCode) { Phone.StartActivityForResult(this, intent, requestCode); }

		internal void PerformCreate() { OnCreate(null); }
		internal void PerformStart() { OnStart(); }
		internal void PerformRestart() { OnRestart(); }
		internal void PerformResume() { OnResume(); OnPostResume(); }
		internal void PerformPause() { OnPause(); }
		internal void PerformStop() { OnStop(); }
		internal void PerformDestroy() { OnDestroy(); }
		internal void PerformNewIntent(Intent intent) { OnNewIntent(intent); }
		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) { OnActivityResult(requestCode, resultCode, data); }
	}

	public class Service : ContextWrapper
	{
	}

	public abstract class IntentService : Service
	{
		protected IntentService(string name) { }
		protected abstract void OnHandleIntent(Intent intent);
		internal void PerformHandleIntent(Intent intent) { OnHandleIntent(intent); }
	}

	[Flags]
	public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x08000000 }

	public class PendingIntent
	{
		internal Intent Intent;

		/// <summary>
		/// Context, requestCode and flags are ignored, so every call gives a new PendingIntent,
		/// whereas Android uses requestCode and flags to match, update or make one-shot an existing
		/// pending intent.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent { Intent = intent };
		}

		/// <summary>
		/// Hands the intent to the app's one activity whatever component it names, whereas Android
		/// starts the activity the intent describes.
		/// </summary>
		public void Send() { Phone.DeliverToActivity(Intent); }
	}

	[Flags]
	public enum NotificationDefaults { Sound = 1, Vibrate = 2 }

	public enum NotificationImportance { Default = 3 }

	public class NotificationChannel
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; }
		public string Id { get; private set; }
		public string Name { get; private set; }
		public string Description { get; set; }
	}

	public class Notification
	{
		public string Group { get; internal set; }
		public bool GroupSummary { get; internal set; }
		public long When { get; internal set; }
		public Bundle Extras { get; } = new Bundle();
		public bool AutoCancel { get; internal set; }
		public PendingIntent ContentIntent { get; internal set; }
		public List<string> Lines { get; } = new List<string>();
	}

	/// <summary>The notification tray.</summary>
	public class NotificationManager
	{
		internal static readonly NotificationManager Instance = new NotificationManager();
		private readonly List<StatusBarNotification> _tray = new List<StatusBarNotification>();
		private readonly HashSet<string> _channels = new HashSet<string>();

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (_tray)
			{
				if (_channels.Add(channel.Id))
				{
					Phone.Print("notification channel created: " + channel.Id + " (" + channel.Name + ")");
				}
			}
		}

		public void Notify(int id, Notification notification) { Notify(null, id, notification); }

		public void Notify(string tag, int id, Notification notification)
		{
			lock (_tray)
			{
				_tray.RemoveAll(n => n.Tag == tag && n.Id == id);
				_tray.Add(new StatusBarNotification { Tag = tag, Id = id, Notification = notification });
			}
			Phone.Print("notification posted: " + Describe(notification));
		}

		internal static string Describe(Notification n)
		{
			string text = (n.GroupSummary ? "[summary] " : "") + n.Extras.GetString("android.title") + " | " + n.Extras.GetString("android.text");
			return n.Lines.Count > 0 ? text + " | " + string.Join(" / ", n.Lines) : text;
		}

		public void Cancel(int id) { Cancel(null, id); }

		/// <summary>Cancelling a group's summary also removes the group's notifications.</summary>
		public void Cancel(string tag, int id)
		{
			lock (_tray)
			{
				foreach (var n in _tray.Where(n => n.Tag == tag && n.Id == id).ToList())
				{
					_tray.Remove(n);
					if (n.Notification.GroupSummary)
					{
						_tray.RemoveAll(m => m.Notification.Group == n.Notification.Group);
					}
				}
			}
		}

		public void CancelAll()
		{
			lock (_tray)
			{
				_tray.Clear();
			}
		}

		public StatusBarNotification[] GetActiveNotifications()
		{
			lock (_tray)
			{
				return _tray.ToArray();
			}
		}
	}

	public enum Importance { Foreground = 100, Cached = 400 }

	public class ActivityManager
	{
		public class RunningAppProcessInfo
		{
			public Importance Importance { get; internal set; }
			public string ProcessName { get; internal set; }
		}

		public class RunningTaskInfo
		{
			public ComponentName TopActivity { get; internal set; }
		}

		public IList<RunningAppProcessInfo> RunningAppProcesses
		{
			get
			{
				return new List<RunningAppProcessInfo>
				{
					new RunningAppProcessInfo { ProcessName = Phone.PackageName, Importance = Phone.Resumed ? Importance.Foreground : Importance.Cached }
				};
			}
		}

		/// <summary>
		/// maxNum is ignored and one task is always returned, naming a launcher package while the
		/// app is not resumed, whereas Android returns up to maxNum tasks.
		/// </summary>
		public IList<RunningTaskInfo> GetRunningTasks(int maxNum)
		{
			string top = Phone.Resumed ? Phone.PackageName : "com.android.launcher";
			return new List<RunningTaskInfo> { new RunningTaskInfo { TopActivity = new ComponentName { PackageName = top } } };
		}
	}

	public class ComponentName
	{
		public string PackageName { get; internal set; }
	}

	/// <summary>Downloads a file to the device's Download folder.</summary>
	public class DownloadManager
	{
		public class Request
		{
			internal readonly string Url;
			internal readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
			internal string FileName;

			public Request(Android.Net.Uri uri) { Url = uri.ToString(); }
			public Request AddRequestHeader(string header, string value) { Headers[header] = value; return this; }
			/// <summary>
			/// dirType is ignored and the file lands in the app-data Download folder rather than
			/// the shared public directory.
			/// </summary>
			public Request SetDestinationInExternalPublicDir(string dirType, string subPath) { FileName = subPath; return this; }
		}

		/// <summary>
		/// The download starts at once on a pool thread with no progress or completion broadcast,
		/// and 1 is always returned, whereas Android's DownloadManager queues it, returns a
		/// distinct id per download and broadcasts when it finishes.
		/// </summary>
		public long Enqueue(Request request)
		{
			Task.Run(() =>
			{
				try
				{
					var message = new HttpRequestMessage(HttpMethod.Get, request.Url);
					foreach (var h in request.Headers)
					{
						message.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
					var response = new HttpClient().SendAsync(message).Result;
					response.EnsureSuccessStatusCode();
					string folder = Path.Combine(Plugins.AppData.Folder, "Download");
					Directory.CreateDirectory(folder);
					string path = Path.Combine(folder, request.FileName);
					File.WriteAllBytes(path, response.Content.ReadAsByteArrayAsync().Result);
					Phone.Print("download complete: " + path);
				}
				catch (Exception e)
				{
					Phone.Print("download failed: " + request.Url + " (" + e.Message + ")");
				}
			});
			return 1;
		}
	}
}

namespace Android.OS
{
	public static class Environment
	{
		public const string DirectoryDownloads = "Download";
	}
}

namespace Android.Support.V4.App
{
	using Android.App;

	public class NotificationManagerCompat
	{
		public static NotificationManagerCompat From(Context context) { return new NotificationManagerCompat(); }
		public void Notify(int id, Notification notification) { NotificationManager.Instance.Notify(id, notification); }
		public void Notify(string tag, int id, Notification notification) { NotificationManager.Instance.Notify(tag, id, notification); }
	}

	public class NotificationCompat
	{
		public abstract class Style
		{
			internal abstract void Apply(Notification notification);
		}

		public class BigTextStyle : Style
		{
			private string _text;
			public BigTextStyle BigText(string text) { _text = text; return this; }
			internal override void Apply(Notification notification) { notification.Extras.PutString("android.bigText", _text); }
		}

		public class InboxStyle : Style
		{
			private readonly List<string> _lines = new List<string>();
			public InboxStyle AddLine(string line) { _lines.Add(line); return this; }
			internal override void Apply(Notification notification) { notification.Lines.AddRange(_lines); }
		}

		public class Builder
		{
			private readonly Notification _n = new Notification { When = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
			private Style _style;

			/// <summary>
			/// Context and channelId are ignored, so the built Notification carries no channel,
			/// unlike the real builder.
			/// </summary>
			public Builder(Context context, string channelId) { }
			public Builder SetContentTitle(string title) { _n.Extras.PutString("android.title", title); return this; }
			public Builder SetContentText(string text) { _n.Extras.PutString("android.text", text); return this; }
			public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
			/// <summary>
			/// Defaults, large icon and small icon are accepted and dropped, whereas the real
			/// builder stores them on the notification.
			/// </summary>
			public Builder SetDefaults(int defaults) { return this; }
			public Builder SetLargeIcon(Android.Graphics.Bitmap icon) { return this; }
			public Builder SetSmallIcon(int icon) { return this; }
			public Builder SetStyle(Style style) { _style = style; return this; }
			public Builder SetGroup(string groupKey) { _n.Group = groupKey; return this; }
			public Builder SetGroupSummary(bool isGroupSummary) { _n.GroupSummary = isGroupSummary; return this; }
			public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }

			public Notification Build()
			{
				_style?.Apply(_n);
				return _n;
			}
		}
	}

	public static class ActivityCompat
	{
		/// <summary>
		/// No dialog is shown: each permission is answered from the OAK_DEVICE_DENY_PERMISSIONS
		/// setting and the callback is posted to the main looper, whereas Android asks the user
		/// first.
		/// </summary>
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			var results = permissions.Select(p => Phone.PermissionGranted(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray();
			Phone.Print("permission asked: " + string.Join(", ", permissions));
			Looper.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
		}
	}
}

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission)
		{
			return Phone.PermissionGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
		}
	}
}

namespace Android.Gms.Common
{
	public static class ConnectionResult
	{
		public const int Success = 0;
		public const int ServiceMissing = 1;
	}

	public class GoogleApiAvailability
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		public int IsGooglePlayServicesAvailable(Context context)
		{
			return Phone.Setting("OAK_DEVICE_NO_PLAY_SERVICES") == "1" ? ConnectionResult.ServiceMissing : ConnectionResult.Success;
		}

		public bool IsUserResolvableError(int errorCode) { return errorCode == ConnectionResult.ServiceMissing; }
		public string GetErrorString(int errorCode) { return "Google Play services are missing."; }
	}
}

namespace HockeyApp.Android
{
	/// <summary>Crash reporting service: a no-op here.</summary>
	public static class CrashManager
	{
		public static void Register(global::Android.App.Activity activity, string appId) { }
	}
}

namespace HockeyApp.Android.Metrics
{
	/// <summary>Metrics service: a no-op here.</summary>
	public static class MetricsManager
	{
		public static void Register(global::Android.App.Application application, string appId) { }
	}
}

namespace Java.Lang
{
	public static class JavaSystem
	{
		/// <summary>System properties such as http.proxyHost; the device has none set.</summary>
		public static string GetProperty(string name) { return null; }
	}
}
