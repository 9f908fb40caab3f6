/*
 * Tests of push messages sent through the tenant's /Admin/Notify call: topic subscription after
 * pairing, how single and grouped messages are posted, revoke messages in the foreground and
 * background, the older-Android case, and opening pages from notifications and deep links.
 */
using System;
using System.IO;
using Xunit;

namespace Ralletix.Mobile.Tests
{
	public class PushTests
	{
		private static void Notify(string query)
		{
			Tenant.Get("/Admin/Notify?" + query);
		}

		[Fact]
		public void RegistrationSubscribesTopicsAfterSignInAndRevokeDropsThem()
		{
			using (var device = DeviceSession.Paired("dan"))
			{
				Assert.Contains("notification channel created: my_notification_channel", device.Output);
				Assert.Contains("firebase: subscribed to global", device.Output);
				Assert.Contains("firebase: subscribed to device-" + device.DeviceGuid, device.Output);
				Assert.Contains("firebase: subscribed to user-", device.Output);
				device.Send("link Sign out");
				device.WaitFor("toolbar: [Unpair]");
				device.Send("tap Unpair");
				device.WaitFor("alert: Unpair device:");
				device.Send("tap OK");
				device.WaitFor("firebase: unsubscribed from user-");
			}
		}

		[Fact]
		public void DeviceAndUserMessagesAreShownAndGroupedWithACount()
		{
			using (var device = DeviceSession.Paired("eve"))
			{
				Notify("user=eve&title=Hello&text=For+you");
				device.WaitFor("notification posted: Hello | For you");
				Notify("device=" + device.DeviceGuid + "&title=Device&text=Only+here");
				device.WaitFor("notification posted: Device | Only here");

				string group = Guid.NewGuid().ToString();
				// %7Bcount%7D is {count} URL-encoded; the second message in the group fills it
				// with 2 and lists the texts newest first.
				Notify("user=eve&title=Chat&text=one&group=" + group + "&summaryTitle=%7Bcount%7D+messages&summaryText=Chat");
				device.WaitFor("notification posted: [summary] Chat | one");
				Notify("user=eve&title=Chat&text=two&group=" + group + "&summaryTitle=%7Bcount%7D+messages&summaryText=Chat");
				device.WaitFor("notification posted: [summary] 2 messages | Chat | two / one");
			}
		}

		[Fact]
		public void RevokeMessageRemovesAccessInForegroundAndAtNextStartFromBackground()
		{
			using (var device = DeviceSession.Paired("fay"))
			{
				// revoke=true makes the tenant mark the device's access revoked before sending, so
				// later access checks are refused as well.
				Notify("device=" + device.DeviceGuid + "&revoke=true");
				device.WaitFor("page: ScanningPairingPage");
				device.WaitFor("alert: Oak: This device's access to the intranet has been revoked.");
			}
			string data, copy = DeviceSession.NewFolder();
			using (var device = DeviceSession.Paired("fay"))
			{
				data = device.AppData;
				File.Copy(Path.Combine(data, "settings.txt"), Path.Combine(copy, "settings.txt"));
				// home puts the app in the background, so the revoke message arrives while the app
				// is not in front.
				device.Send("home");
				device.WaitFor("app in background");
				Notify("device=" + device.DeviceGuid + "&revoke=true");
				device.WaitFor("firebase: unsubscribed from user-");
				device.Send("quit");
				device.Exited();
			}
			// The copy never got the message: the server refuses its access all the same.
			using (var device = new DeviceSession(copy))
			{
				device.WaitFor("button: [Log in to Oak]");
				device.Send("tap Log in to Oak");
				device.WaitFor("alert: Oak: This device's access to the intranet has been revoked.");
			}
			using (var device = new DeviceSession(data))
			{
				// This folder shows the revoked alert at start without a tap, because the message
				// had already removed its access.
				device.WaitFor("alert: Oak: This device's access to the intranet has been revoked.");
			}
		}

		[Fact]
		public void OrdinaryMessageInTheBackgroundBeforeAndroid5LeavesTheDevicePaired()
		{
			string data;
			// SDK 19 is API level 19, Android 4.4, a version below Android 5.
			using (var device = DeviceSession.Paired("hal", null, ("OAK_DEVICE_SDK", "19")))
			{
				data = device.AppData;
				device.Send("home");
				device.WaitFor("app in background");
				Notify("device=" + device.DeviceGuid + "&title=Old&text=Android");
				device.WaitFor("notification posted: Old | Android");
				device.Send("quit");
				device.Exited();
			}
			using (var device = new DeviceSession(data, "", ("OAK_DEVICE_SDK", "19")))
			{
				device.WaitFor("button: [Log in to Oak]");
				// An ordinary message handled in the background must not unpair the device at its
				// next start.
				Assert.DoesNotContain("Unpairing device", device.Output);
			}
		}

		[Fact]
		public void TappingNotificationsAndDeepLinksOpenTheirPages()
		{
			using (var device = DeviceSession.Paired("gus"))
			{
				Notify("user=gus&title=Single&text=Open+me");
				device.WaitFor("notification posted: Single | Open me");
				device.Send("home");
				// The open commands pick notifications by number; after the single and group ones
				// are opened, the tray is empty.
				device.Send("open 1");
				device.WaitFor("web: https://oak.tenants.example/Notification/Open?guid=");

				string group = Guid.NewGuid().ToString();
				Notify("user=gus&title=Chat&text=one&group=" + group + "&summaryTitle=%7Bcount%7D+new&summaryText=Chat");
				Notify("user=gus&title=Chat&text=two&group=" + group + "&summaryTitle=%7Bcount%7D+new&summaryText=Chat");
				device.WaitFor("notification posted: [summary] 2 new");
				device.Send("open 2");
				device.WaitFor("web: https://oak.tenants.example/Notification/OpenGroup?groupId=" + group);
				device.Send("notifications");
				device.WaitFor("tray: 0 notification(s)");

				// The path after the scheme of the deep link is opened under the tenant address.
				device.Send("deeplink com.lornelia.oak.mobile://News/5");
				device.WaitFor("web: https://oak.tenants.example/News/5");
			}
		}
	}
}
