/*
 * Android implementation of INotificationRegistration, registered as a Forms dependency. Register
 * checks for Google Play services, creates the notification channel on API 26 and up, and starts
 * RegistrationIntentService to subscribe to push topics. Deregister clears shown notifications and
 * starts the same service with the revoke extra. The cancel calls are queued on the main thread.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Widget;
using Android.OS;
using Firebase.Iid;
using Ralletix.Mobile.Core;
using Ralletix.Mobile.Core.Extensions;
using Ralletix.Mobile.Core.Language;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Ralletix.Mobile.App.Droid.NotificationRegistration))]
namespace Ralletix.Mobile.App.Droid
{
    public class NotificationRegistration : INotificationRegistration
    {
        /// <summary>
        /// Channel id that NotificationListenerService builds every notification with. On API 26
        /// and up, Register must create the channel before those notifications can appear.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        private static object _locker = new object();

        public NotificationRegistration()
        {
        }

        public void ReadAll()
        {
            // Queued on the main thread, so the cancel happens after this method returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                var notificationManager = (NotificationManager)Forms.Context.GetSystemService(Context.NotificationService);
                notificationManager.CancelAll();
            });
            
        }

        public void ReadAllInGroup(string groupId)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var notificationManager = (NotificationManager)Forms.Context.GetSystemService(Context.NotificationService);
                // Cancels the group's summary, posted by the listener service under tag groupId
                // and id 0, which takes the group's notifications with it.
                notificationManager.Cancel(groupId, 0);
            });
        }

        public void Register()
        {
            if (IsPlayServicesAvailable())
            {
                // A repeat call with the same id still leaves a single channel, as Android keeps
                // one channel per id.
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    var channel = new NotificationChannel(CHANNEL_ID, "General notifications", NotificationImportance.Default)
                    {
                        Description = "All notifications appear in this channel"
                    };

                    var notificationManager = (NotificationManager)Forms.Context.GetSystemService(Context.NotificationService);
                    notificationManager.CreateNotificationChannel(channel);
                }

                var intent = new Intent(Forms.Context, typeof(RegistrationIntentService));
                Forms.Context.StartService(intent);
            }
        }

        public void Deregister()
        {
            // Clearing of shown notifications is queued first; then the revoke extra makes the
            // service delete the Firebase instance id.
            ReadAll();

            var intent = new Intent(Forms.Context, typeof(RegistrationIntentService));
            intent.PutExtra("revoke", true);
            Forms.Context.StartService(intent);
        }

        public void ResetBadgeCount()
        {
        }

        /// <summary>
        /// On any result other than Success, queues a toast on the main thread and returns false,
        /// so Register does nothing. The toast shows Google's error text when the user can resolve
        /// the problem, and the app's unsupported-device text otherwise.
        /// </summary>
        private Boolean IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Forms.Context);
            if (resultCode != ConnectionResult.Success)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    {
                        Toast.MakeText(Forms.Context, GoogleApiAvailability.Instance.GetErrorString(resultCode), ToastLength.Long).Show();
                    }
                    else
                    {
                        Toast.MakeText(Forms.Context, Core.Language.Strings.ThisDeviceIsNotSupported, ToastLength.Long).Show();
                    }
                });
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
