// The device stand-in: starts the app's launcher activity as Android does, runs its lifecycle,
// services, pending intents and the file chooser, and carries out what the user types
// (see README: tap, type, back, link, upload, camera, notifications, open, deeplink, home,
// resume, screen, quit).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace AndroidStub
{
	public static class Phone
	{
		private static readonly object _printLock = new object();
		private static Type _launcher;
		private static Activity _activity;
		private static Assembly _app;

		public static string PackageName { get; private set; }
		public static bool Resumed { get; private set; }
		internal static string ChosenFile;

		public static string Setting(string name)
		{
			return Environment.GetEnvironmentVariable(name);
		}

		public static bool PermissionGranted(string permission)
		{
			return Setting("OAK_DEVICE_DENY_PERMISSIONS") != "1";
		}

		public static void Print(string line)
		{
			lock (_printLock)
			{
				Console.WriteLine(line);
				Console.Out.Flush();
			}
		}

		internal static string ResourceName(int id)
		{
			var field = _app.GetTypes().Where(t => t.Name == "Resource").SelectMany(t => t.GetNestedTypes())
				.SelectMany(t => t.GetFields()).FirstOrDefault(f => f.IsLiteral && (int)f.GetValue(null) == id);
			return field == null ? "0x" + id.ToString("x") : field.Name.Replace('_', '.');
		}

		/// <summary>
		/// Starts the app in the assembly: its activity marked MainLauncher, with the launch intent
		/// (extras or a data URI), then reads the user's commands until the app ends.
		/// </summary>
		public static void Run(Assembly app, Intent launch)
		{
			_app = app;
			_launcher = app.GetTypes().First(t => t.GetCustomAttributes<ActivityAttribute>().Any(a => a.MainLauncher));
			string name = _launcher.GetCustomAttribute<ActivityAttribute>().Name;
			// The package name is the launcher activity's Name up to its last dot, not a package
			// read from a manifest.
			PackageName = name.Substring(0, name.LastIndexOf('.'));
			Looper.Idle = Screen.Refresh;
			Looper.Post(() => Launch(launch ?? new Intent()));

			var input = new System.Threading.Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					string command = line.Trim();
					Looper.Post(() => Command(command));
				}
				Looper.Post(() => Command("quit"));
			}) { IsBackground = true };
			input.Start();
			Looper.Loop();
		}

		private static void Launch(Intent intent)
		{
			_activity = (Activity)Activator.CreateInstance(_launcher);
			_activity.Intent = intent;
			_activity.PerformCreate();
			_activity.PerformStart();
			_activity.PerformResume();
			Resumed = true;
		}

		internal static void Finish(Activity activity)
		{
			if (Resumed)
			{
				activity.PerformPause();
			}
			activity.PerformStop();
			activity.PerformDestroy();
			Resumed = false;
			_activity = null;
			Print("app closed");
			// Ending the looper ends the program, whereas on Android finishing the last activity
			// can leave the process running.
			Looper.Quit();
		}

		/// <summary>A single-instance activity gets the intent through OnNewIntent and comes to the front.</summary>
		internal static void DeliverToActivity(Intent intent)
		{
			Looper.Post(() =>
			{
				if (_activity == null)
				{
					Launch(intent);
					return;
				}
				_activity.PerformNewIntent(intent);
				Foreground();
			});
		}

		private static void Foreground()
		{
			if (!Resumed)
			{
				_activity.PerformRestart();
				_activity.PerformStart();
				_activity.PerformResume();
				Resumed = true;
			}
		}

		internal static void StartService(Intent intent)
		{
			// Only IntentService subclasses do any work here: other services are constructed and
			// never called, whereas Android runs OnCreate and OnStartCommand for every started
			// service; the lock on the component type handles one intent at a time, like
			// IntentService's single worker.
			var service = Activator.CreateInstance(intent.Component, true);
			var intentService = service as IntentService;
			if (intentService != null)
			{
				Task.Run(() =>
				{
					lock (intent.Component)
					{
						try
						{
							intentService.PerformHandleIntent(intent);
						}
						catch (Exception e)
						{
							Print("service crashed: " + e.Message);
						}
					}
				});
			}
		}

		/// <summary>The only activity started for a result is the file chooser: it answers with the file the user named.</summary>
		internal static void StartActivityForResult(Activity activity, Intent intent, int requestCode)
		{
			string path = ChosenFile;
			ChosenFile = null;
			Looper.Post(() =>
			{
				bool chosen = path != null && File.Exists(path);
				Print(chosen ? "file chooser: picked " + path : "file chooser: cancelled");
				var data = chosen ? new Intent { Data = Android.Net.Uri.Parse(new Uri(Path.GetFullPath(path)).ToString()) } : null;
				activity.PerformActivityResult(requestCode, chosen ? Result.Ok : Result.Canceled, data);
			});
		}

		private static void Command(string line)
		{
			if (_activity == null || line.Length == 0)
			{
				return;
			}
			string verb = line.Split(' ')[0].ToLowerInvariant();
			string rest = line.Substring(verb.Length).Trim();
			var notifications = NotificationManager.Instance.GetActiveNotifications();
			bool ok = true;
			switch (verb)
			{
				case "tap":
					ok = Screen.Tap(rest);
					break;
				case "type":
					int index;
					var parts = rest.Split(new[] { ' ' }, 2);
					ok = int.TryParse(parts[0], out index) && Screen.Type(index, parts.Length > 1 ? parts[1] : string.Empty);
					break;
				case "back":
					_activity.OnBackPressed();
					break;
				case "link":
					var view = Screen.ShownWebView;
					var link = view?.Links.FirstOrDefault(l => string.Equals(l.Key, rest, StringComparison.OrdinalIgnoreCase));
					ok = link?.Value != null;
					if (ok)
					{
						view.Click(link.Value.Value);
					}
					break;
				case "upload":
					var page = Screen.ShownWebView;
					ok = page != null && page.HasFileInput;
					if (ok)
					{
						page.ChooseFile(rest);
					}
					break;
				case "camera":
					ok = ZXing.Mobile.MobileBarcodeScanner.Active != null && File.Exists(rest);
					if (ok)
					{
						ZXing.Mobile.MobileBarcodeScanner.Active.See(rest);
					}
					break;
				case "notifications":
					Print("tray: " + notifications.Length + " notification(s)");
					for (int i = 0; i < notifications.Length; i++)
					{
						Print("  " + (i + 1) + ". " + NotificationManager.Describe(notifications[i].Notification));
					}
					break;
				case "open":
					int n;
					ok = int.TryParse(rest, out n) && n >= 1 && n <= notifications.Length;
					if (ok)
					{
						var tapped = notifications[n - 1];
						if (tapped.Notification.AutoCancel)
						{
							NotificationManager.Instance.Cancel(tapped.Tag, tapped.Id);
						}
						tapped.Notification.ContentIntent?.Send();
					}
					break;
				case "deeplink":
					DeliverToActivity(new Intent { Data = Android.Net.Uri.Parse(rest) });
					break;
				case "home":
					if (Resumed)
					{
						_activity.PerformPause();
						_activity.PerformStop();
						Resumed = false;
						Print("app in background");
					}
					break;
				case "resume":
					Foreground();
					break;
				case "screen":
					Print("---- screen ----\n" + Screen.Text + "\n---- end ----");
					break;
				case "quit":
					Finish(_activity);
					break;
				default:
					ok = false;
					break;
			}
			if (!ok)
			{
				Print("cannot: " + line);
			}
		}
	}
}
