/*
 * Receives Firebase push messages and, while Settings.HasAccess is set, decrypts the "dto" payload
 * of messages sent to this device's or this user's topic into a NotificationDTO. A revoke message
 * clears access, deletes the instance id through RegistrationIntentService and cancels all shown
 * notifications. Any other message becomes a notification whose tap opens MainActivity with extras
 * that MainActivity.OnNewIntent reads. On API 23 and up, grouped messages also get an inbox
 * summary. When the app is in the foreground, the server-side notification count is then reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Graphics;
using Android.OS;
using Android.Service.Notification;
using Android.Support.V4.App;
using Android.Util;
using Android.Widget;
using Firebase.Iid;
using Firebase.Messaging;
using Newtonsoft.Json;
using Ralletix.Mobile.Core;
using Ralletix.Mobile.Shared;

namespace Ralletix.Mobile.App.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    class NotificationListenerService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            var from_obj = message.From;
            IDictionary<string, string> notificationData = message.Data;

            Log.Debug("Oak - App", "Message received from - " + from_obj);

            // Without access, every message is dropped, including revoke messages.
            if (Settings.HasAccess)
            {
                try
                {
                    NotificationDTO dtoObj = null;
                    var deviceGuid = Settings.DeviceGuid;

                    // Only a message whose sender is "/topics/device-" plus the device guid, the
                    // topic RegistrationIntentService subscribes to, is decrypted with
                    // DecryptDeviceData. With an empty guid this branch is skipped.
                    if (deviceGuid != Guid.Empty && from_obj == ("/topics/device-" + deviceGuid.ToString()))
                    {
                        try
                        {
                            // A missing "dto" entry or a failed decryption is logged and leaves
                            // dtoObj null, so nothing is shown.
                            var encryptedFromServer = JsonConvert.DeserializeObject<byte[]>(notificationData["dto"]);

                            var decryption = new DataEncryption_Android();
                            dtoObj = new NotificationDTO(decryption.DecryptDeviceData(encryptedFromServer));
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Oak - App", "Could not decrypt device notification");
                        }
                    }

                    var userGuid = Settings.UserGuid;
                    // User-topic messages go through DecryptUserData instead. Messages from any
                    // other topic, such as the global one, leave dtoObj null and are ignored.
                    if (userGuid != Guid.Empty && from_obj == ("/topics/user-" + userGuid.ToString()))
                    {
                        try
                        {
                            var encryptedFromServer = JsonConvert.DeserializeObject<byte[]>(notificationData["dto"]);

                            var decryption = new DataEncryption_Android();
                            dtoObj = new NotificationDTO(decryption.DecryptUserData(encryptedFromServer));
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Oak - App", "Could not decrypt user notification");
                        }
                    }


                    if (dtoObj != null)
                    {
                        if (dtoObj.Revoke)
                        {
                            // Access is cleared first, so later messages are dropped by the
                            // HasAccess check above.
                            Settings.HasAccess = false;
                            Settings.RevokedViaNotification = true;

                            // The revoke extra makes RegistrationIntentService delete the Firebase
                            // instance id instead of subscribing.
                            var intent = new Intent(this, typeof(RegistrationIntentService));
                            intent.PutExtra("revoke", true);
                            StartService(intent);

                            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                            notificationManager.CancelAll();

                            // Running is true between MainActivity's start and stop; otherwise the
                            // revoke is left as a Settings flag.
                            if (MainActivity.Running)
                            {
                                try
                                {
                                    Core.App.RevokeFromNotification();
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("Oak - App", "Exception while revoking from a notification");
                                }
                            }
                            else
                            {
                                Settings.RevokedFromNotificationNotForeground = true;
                            }
                        }
                        else
                        {
                            var notificationManager = NotificationManagerCompat.From(this);

                            Intent activityIntent = new Intent(this, typeof(MainActivity));
                            // ClearTop removes activities above an existing MainActivity. The guid
                            // extra is read by OnNewIntent's single-notification branch.
                            activityIntent.AddFlags(ActivityFlags.IncludeStoppedPackages);
                            activityIntent.AddFlags(ActivityFlags.ClearTop);
                            activityIntent.PutExtra("guid", dtoObj.NotificationGuid.ToString());

                            // BigTextStyle lets the full text show when the notification is
                            // expanded.
                            var entireNotificationBuilder = new NotificationCompat.BigTextStyle();
                            entireNotificationBuilder.BigText(dtoObj.Text);

                            NotificationCompat.Builder notificationBuilder = new NotificationCompat.Builder(this, NotificationRegistration.CHANNEL_ID)
                                                        .SetContentTitle(dtoObj.Title)
                                                        .SetContentText(dtoObj.Text)
                                                        .SetAutoCancel(true)
                                                        .SetDefaults((int)NotificationDefaults.Vibrate)
                                                        .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_AppIconLarge))
                                                        .SetStyle(entireNotificationBuilder);

                            NotificationCompat.Builder summaryNotification = null;

                            // Hashing the notification guid gives each message its own
                            // notification id. Below API 23, a grouped message uses the group id's
                            // hash instead, so each new message in that group replaces the
                            // previous one.
                            int uniqueId = dtoObj.NotificationGuid.GetHashCode();

                            if (dtoObj.GroupId != Guid.Empty)
                            {
                                var groupId = dtoObj.GroupId.ToString();

                                // These extras make MainActivity.OnNewIntent open the group rather
                                // than the single notification, since it checks groupId before
                                // guid.
                                activityIntent.PutExtra("groupId", groupId);
                                activityIntent.PutExtra("groupType", (int)dtoObj.GroupType);

                                if ((int)Build.VERSION.SdkInt >= 23)
                                {
                                    notificationBuilder.SetGroup(groupId);

                                    // Collects this group's shown notifications, newest first,
                                    // leaving out the summary, which is the only one tagged with
                                    // the group id. Example: two earlier messages plus the summary
                                    // on screen give a list of two.
                                    var allNotificationsThisGroup = (from n in (((NotificationManager)GetSystemService(NotificationService)).GetActiveNotifications()).Where(n => n.Notification.Group != null && n.Notification.Group.Equals(groupId) && (n.Tag == null || !n.Tag.Equals(groupId)))
                                                                     orderby n.Notification.When descending
                                                                     select n).ToList();

                                    var groupSummaryNotificationBuilder = new NotificationCompat.InboxStyle();

                                    // The incoming message becomes the first inbox line, followed
                                    // by the older texts.
                                    groupSummaryNotificationBuilder.AddLine(dtoObj.Text);

                                    foreach (StatusBarNotification notification in allNotificationsThisGroup)
                                    {
                                        // "android.text" is the extras key holding a
                                        // notification's content text.
                                        var text = notification.Notification.Extras.GetCharSequence("android.text");

                                        if (text != null)
                                        {
                                            groupSummaryNotificationBuilder.AddLine(text.ToString());
                                        }
                                        else
                                        {
                                            groupSummaryNotificationBuilder.AddLine("Could not get old text");
                                        }
                                    }

                                    // The +1 counts the message being posted now; with two earlier
                                    // messages, the count is 3.
                                    var countOfNotificationsInGroup = allNotificationsThisGroup.Count() + 1;

                                    summaryNotification = new NotificationCompat.Builder(this, NotificationRegistration.CHANNEL_ID)
                                                                   .SetGroup(groupId)
                                                                   .SetGroupSummary(true)
                                                                   .SetAutoCancel(true)
                                                                   .SetStyle(groupSummaryNotificationBuilder);

                                    // When there are other messages besides this one, every
                                    // "{count}" in the group summary title and text becomes the
                                    // count, for example 3. A lone message's summary just repeats
                                    // its own title and text.
                                    if (countOfNotificationsInGroup > 1)
                                    {
                                        summaryNotification.SetContentTitle(dtoObj.GroupSummaryTitle.Replace("{count}", countOfNotificationsInGroup.ToString()))
                                                       .SetContentText(dtoObj.GroupSummaryText.Replace("{count}", countOfNotificationsInGroup.ToString()));
                                    }
                                    else
                                    {
                                        summaryNotification.SetContentTitle(dtoObj.Title)
                                                     .SetContentText(dtoObj.Text);
                                    }
                                }
                                else
                                {
                                    uniqueId = groupId.GetHashCode();
                                }
                            }

                            // The request code is the millisecond part of the current time, 0 to
                            // 999. PendingIntents that differ only in extras are matched by
                            // request code, and UpdateCurrent writes the new extras into a
                            // matching one. OneShot lets the intent fire only once.
                            PendingIntent pendingIntent = PendingIntent.GetActivity(this, DateTime.Now.Millisecond, activityIntent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);
                            notificationBuilder.SetContentIntent(pendingIntent);

                            if ((int)Build.VERSION.SdkInt >= 21)
                            {
                                // From API 21 on, the status-bar icon is the separate stat
                                // drawable.
                                notificationBuilder.SetSmallIcon(Resource.Drawable.ic_stat_AppIcon);
                            }
                            else
                            {
                                notificationBuilder.SetSmallIcon(Resource.Drawable.ic_AppIconLarge); //This ends up as a white filled square on later android verisons
                            }

                            // Posted with no tag under uniqueId, so it never takes the summary's
                            // slot, which is tagged with the group id.
                            notificationManager.Notify(uniqueId, notificationBuilder.Build());

                            if (summaryNotification != null)
                            {
                                if ((int)Build.VERSION.SdkInt >= 21)
                                {
                                    summaryNotification.SetSmallIcon(Resource.Drawable.ic_stat_AppIcon);
                                }
                                else
                                {
                                    summaryNotification.SetSmallIcon(Resource.Drawable.ic_AppIconLarge);
                                }

                                // Tapping the summary fires the same PendingIntent as this
                                // message.
                                summaryNotification.SetContentIntent(pendingIntent);

                                // The summary is posted under tag = group id and id 0, so each
                                // new message in a group replaces it, the count above leaves it
                                // out and ReadAllInGroup cancels it.
                                notificationManager.Notify(dtoObj.GroupId.ToString(), 0, summaryNotification.Build());
                            }


                            var activityManager = (ActivityManager)this.GetSystemService(ActivityService);
                            bool isInForeground = false;

                            // On API 21 and up, the app counts as foreground when a process named
                            // after this package has foreground importance. Older versions compare
                            // the package of the top activity in the most recent task.
                            if ((int)Build.VERSION.SdkInt >= 21) //lollipop and above
                            {
                                foreach (var appProcess in activityManager.RunningAppProcesses)
                                {
                                    if (appProcess.Importance == Importance.Foreground && appProcess.ProcessName.Equals(PackageName))
                                    {
                                        isInForeground = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (activityManager.GetRunningTasks(1)[0].TopActivity.PackageName.Equals(PackageName))
                                {
                                    isInForeground = true;
                                }
                            }


                            if (isInForeground)
                            {
                                // The server's notification count is reset only while the user is
                                // in the app.
                                Core.App.ResetNotificationCountOnServer();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in decoding, building or posting is logged by its message, and
                    // the push is dropped.
                    Log.Error("Oak - App", ex.Message);
                }
            }
        }
    }
}
