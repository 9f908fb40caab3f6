/*
 * Background service that keeps this device's Firebase topic subscriptions. Each intent is handled
 * on the IntentService worker thread. One with the revoke extra deletes the Firebase instance id;
 * any other subscribes to the global topic, the device topic and, when a user guid is set, the
 * user topic. NotificationListenerService compares a message's sender against these topic names.
 * Both paths hold the same static lock.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Android.Util;
using Android.Widget;
using Firebase.Iid;
using Firebase.Messaging;
using Ralletix.Mobile.Core;
using Ralletix.Mobile.Core.Language;
using Ralletix.Mobile.Shared;
using Xamarin.Forms;

namespace Ralletix.Mobile.App.Droid
{
    [Service(Exported = false)]
    class RegistrationIntentService : IntentService
    {
        static RegistrationIntentService instance = null;

        static object _locker = new object();

        public RegistrationIntentService() : base("RegistrationIntentService")
        {
            instance = this;
        }

        protected override void OnHandleIntent(Intent intent)
        {
            // The revoke extra is set by NotificationRegistration.Deregister and by
            // NotificationListenerService on a revoke message.
            if (intent.GetBooleanExtra("revoke", false))
            {
                Unsubscribe(intent);
            }
            else
            {
                DoRegistration();
            }
        }


        public void DoRegistration()
        {
            try
            {
                lock (_locker)
                {
                    Subscribe();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Oak - App", "Error when do registration");
            }
        }

        void SendRegistrationToAppServer(string token)
        {
        }

        public void Subscribe()
        {
            var deviceGuidString = Settings.DeviceGuid.ToString();
            // For example, device guid G gives the topic "/topics/device-G", the sender string
            // NotificationListenerService accepts for device messages.
            var deviceTopic = "device-" + deviceGuidString;

            FirebaseMessaging.Instance.SubscribeToTopic("/topics/global");
            FirebaseMessaging.Instance.SubscribeToTopic("/topics/" + deviceTopic);


            // Without a user guid, only the global and device topics are subscribed.
            if (Settings.UserGuid != Guid.Empty)
            {
                var userGuidString = Settings.UserGuid.ToString();
                var userTopic = "user-" + userGuidString;

                FirebaseMessaging.Instance.SubscribeToTopic("/topics/" + userTopic);
            }
        }

        public void Unsubscribe(Intent intent)
        {
            try
            {
                lock (_locker)
                {
                    // Any exception from deleting the instance id is caught and dropped.
                    FirebaseInstanceId.Instance.DeleteInstanceId();

                    //We don't unsubscribe from topics because they get force deleted when the instance id gets deleted (invalidating the device token)
                }
            }
            catch(Exception ex) 
            {
            }
        }
    }
}
