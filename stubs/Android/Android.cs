// Stand-in for Mono.Android: the members of Android.* that the Droid code calls, backed by the
// device stand-in in Phone.cs (activity lifecycle, services, notification tray, toasts, log).
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidStub;

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
			public const string Camera = "android.permission.CAMERA";
		}
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class GeneratedEnumAttribute : Attribute
	{
	}
}

namespace Android.OS
{
	public class Bundle
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		public bool ContainsKey(string key) { return Values.ContainsKey(key); }
		public object Get(string key) { object v; return Values.TryGetValue(key, out v) ? v : null; }
		public string GetString(string key) { return Get(key) as string; }
		public string GetCharSequence(string key) { return Get(key) as string; }
		public int GetInt(string key) { object v = Get(key); return v is int ? (int)v : 0; }
		public void PutString(string key, string value) { Values[key] = value; }
	}

	public enum BuildVersionCodes
	{
		Lollipop = 21,
		M = 23,
		O = 26,
		Tiramisu = 33
	}

	public static class Build
	{
		/// <summary>
		/// Fixed here; on a real device these hold the maker and model.
		/// </summary>
		public static string Manufacturer = "Stand-in";
		public static string Model = "Virtual Phone";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt
			{
				// Taken from the OAK_DEVICE_SDK setting, defaulting to 33, rather than from the
				// device. A non-numeric value throws.
				get { return (BuildVersionCodes)int.Parse(Phone.Setting("OAK_DEVICE_SDK") ?? "33"); }
			}
		}
	}
}

namespace Android.Util
{
	public static class Log
	{
		/// <summary>
		/// These return 0 here; Android returns the number of bytes written.
		/// </summary>
		public static int Debug(string tag, string msg) { Phone.Print("log D/" + tag + ": " + msg); return 0; }
		public static int Info(string tag, string msg) { Phone.Print("log I/" + tag + ": " + msg); return 0; }
		public static int Error(string tag, string msg) { Phone.Print("log E/" + tag + ": " + msg); return 0; }
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public int R, G, B;
		public Color(int r, int g, int b) { R = r; G = g; B = b; }
		public static Color White { get { return new Color(255, 255, 255); } }

		public static Color ParseColor(string hex)
		{
			// Only hex works here and any alpha is dropped. Android also accepts names such as
			// "red".
			int v = Convert.ToInt32(hex.TrimStart('#'), 16);
			return new Color((v >> 16) & 255, (v >> 8) & 255, v & 255);
		}
	}

	public class Bitmap
	{
	}

	public static class BitmapFactory
	{
		/// <summary>
		/// The id is ignored and an empty Bitmap is returned.
		/// </summary>
		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) { return new Bitmap(); }
	}
}

namespace Android.Content.Res
{
	public class Resources
	{
	}
}

namespace Android.Content.PM
{
	public enum LaunchMode { Standard, SingleTop, SingleTask, SingleInstance }

	[Flags]
	public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

	public enum Permission { Denied = -1, Granted = 0 }

	public class PackageManager
	{
		public const string FeatureCamera = "android.hardware.camera";

		public bool HasSystemFeature(string feature)
		{
			// Every feature counts as present except the camera when OAK_DEVICE_NO_CAMERA is "1";
			// Android answers per device.
			return !(feature == FeatureCamera && Phone.Setting("OAK_DEVICE_NO_CAMERA") == "1");
		}
	}
}

namespace Android.Net
{
	public class Uri
	{
		private readonly string _text;
		private Uri(string text) { _text = text; }
		public static Uri Parse(string text) { return new Uri(text); }
		public override string ToString() { return _text; }
	}
}

namespace Android.Content
{
	using Android.OS;

	[Flags]
	public enum ActivityFlags { ClearTop = 0x04000000, IncludeStoppedPackages = 0x20 }

	public class Context
	{
		public const string NotificationService = "notification";
		public const string ActivityService = "activity";
		public const string DownloadService = "download";

		public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
		public string PackageName { get { return Phone.PackageName; } }
		public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

		public object GetSystemService(string name)
		{
			switch (name)
			{
				case NotificationService: return Android.App.NotificationManager.Instance;
				case ActivityService: return new Android.App.ActivityManager();
				case DownloadService: return new Android.App.DownloadManager();
				default: return null;
			}
		}

		public virtual void StartService(Intent intent)
		{
			Phone.StartService(intent);
		}
	}

	public class ContextWrapper : Context
	{
	}

	public class Intent
	{
		public Intent() { }
		public Intent(Context context, Type type) { Component = type; }

		public Type Component { get; set; }
		public Android.Net.Uri Data { get; set; }
		public Bundle Extras { get; private set; }

		public string DataString
		{
			get { return Data == null ? null : Data.ToString(); }
		}

		/// <summary>
		/// Flags are ignored here; Android adds them to the intent.
		/// </summary>
		public Intent AddFlags(ActivityFlags flags) { return this; }

		private Intent Put(string name, object value)
		{
			if (Extras == null)
			{
				Extras = new Bundle();
			}
			Extras.Values[name] = value;
			return this;
		}

		public Intent PutExtra(string name, bool value) { return Put(name, value); }
		public Intent PutExtra(string name, int value) { return Put(name, value); }
		public Intent PutExtra(string name, string value) { return Put(name, value); }

		public bool GetBooleanExtra(string name, bool defaultValue)
		{
			object v = Extras == null ? null : Extras.Get(name);
			return v is bool ? (bool)v : defaultValue;
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			// Copies only Data and drops the title. Android wraps the whole target intent in a
			// chooser intent.
			return new Intent { Data = target.Data };
		}
	}
}

namespace Android.Views
{
	using Android.Content;

	public enum SoftInput { AdjustResize = 16 }

	public enum StatusBarVisibility { Visible = 0 }

	public class View
	{
		public View(Context context) { }

		public StatusBarVisibility SystemUiVisibility { get; set; }
		public int Right { get; set; }
		public int Top { get; set; }
		public void SetPadding(int left, int top, int right, int bottom) { }
		public void SetBackgroundColor(Android.Graphics.Color color) { }
	}

	public class ViewGroup : View
	{
		public readonly List<View> Children = new List<View>();

		public ViewGroup(Context context) : base(context) { }

		public void AddView(View child, LayoutParams layoutParams) { Children.Add(child); }

		public class LayoutParams
		{
			public const int WrapContent = -2;
			public LayoutParams(int width, int height) { }
		}
	}

	public class Window
	{
		public View DecorView { get; } = new View(null);
		/// <summary>
		/// These window setters do nothing here.
		/// </summary>
		public void SetSoftInputMode(SoftInput mode) { }
		public void SetStatusBarColor(Android.Graphics.Color color) { }
	}
}

namespace Android.Widget
{
	using Android.Content;
	using Android.Views;

	public enum ToastLength { Short, Long }

	public class Toast
	{
		private string _text;

		public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast { _text = text }; }
		public void Show() { Phone.Print("toast: " + _text); }
	}

	public class TextView : View
	{
		public TextView(Context context) : base(context) { }
		public string Text { get; set; }
		public void SetTextColor(Android.Graphics.Color color) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public event EventHandler Click;
		public void PerformClick() { Click?.Invoke(this, EventArgs.Empty); }
	}

	public enum LayoutRules { AlignParentRight = 11 }

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public void AddRule(LayoutRules verb) { }
		}
	}
}

namespace Android.Service.Notification
{
	public class StatusBarNotification
	{
		public string Tag { get; internal set; }
		public int Id { get; internal set; }
		public Android.App.Notification Notification { get; internal set; }
	}
}
