// The device stand-in's start command: launches the app's MainLauncher activity, optionally with
// a deep link (--link URL) or notification extras (--extra name=value), then takes the user's
// commands on stdin (README).
using System;
using Android.Content;
using AndroidStub;

namespace Device
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var launch = new Intent();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--link")
				{
					launch.Data = Android.Net.Uri.Parse(args[i + 1]);
				}
				else if (args[i] == "--extra")
				{
					var pair = args[i + 1].Split(new[] { '=' }, 2);
					launch.PutExtra(pair[0], pair[1]);
				}
			}
			Phone.Run(typeof(Ralletix.Mobile.App.Droid.MainActivity).Assembly, launch);
		}
	}
}
