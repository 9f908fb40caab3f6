/*
 * Writes app log lines to Android's logcat, at error level for the "Error" type and debug level
 * otherwise.
 */
using System;
using Android.Util;
using Ralletix.Mobile.App.Droid;
using Ralletix.Mobile.Core;
using Xamarin.Forms;

[assembly: Dependency(typeof(DeviceLogger_Android))]
namespace Ralletix.Mobile.App.Droid
{
    public class DeviceLogger_Android : IDeviceLogger
    {
        public void Log(string type, string tag, string message)
        {
            // Exact, case-sensitive match: "error" or "Warning" fall to debug.
            if (type == "Error")
            {
                Android.Util.Log.Error(tag, message);
            }
            else
            {
                Android.Util.Log.Debug(tag, message);
            }
        }

        public void LogException(string type, string tag, string message, Exception e)
        {
            // Only e.Message is logged, not the stack trace or inner exceptions.
            Log(type, tag, message + ": " + e.Message);
        }
    }
}
