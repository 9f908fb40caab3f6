/*
 * End-to-end tests that start the device app on storage left by an earlier paired run and drive it
 * with typed commands through DeviceSession. They check how the stored access is reused, given up
 * or refused.
 */
using System.IO;
using Xunit;

namespace Ralletix.Mobile.Tests
{
	public class AccessTests
	{
		[Fact]
		public void PairedDeviceRestartsOnLoginPageAndLogsIn()
		{
			string data = DeviceSession.PairedAndClosed("ann");
			string settings = Path.Combine(data, "settings.txt");
			// Rewriting the stored tenant name to Old lets the test see that a later access check
			// writes back the name Oak.
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("TenantName=Oak", "TenantName=Old"));
			using (var device = new DeviceSession(data))
			{
				device.WaitFor("page: LoginPage");
				device.WaitFor("button: [Log in to Old]");
				device.Send("tap Log in to Old");
				device.WaitFor("label: Checking access...");
				device.WaitFor("web: https://oak.tenants.example/ \"Home\"");
				// Screen polls until the settings file holds the new name, because that write can
				// come after the Home page appears; the assert then fails if it never does.
				device.Screen(text => File.ReadAllText(settings).Contains("TenantName=Oak"));
				Assert.Contains("TenantName=Oak", File.ReadAllText(settings));
			}
		}

		[Fact]
		public void UnpairingTellsTheServerWhichThenRefusesTheOldAccess()
		{
			// The copy keeps the settings from before unpairing, so a second run on it sends the
			// same access the server has since marked revoked.
			string data = DeviceSession.PairedAndClosed("ann"), copy = DeviceSession.NewFolder();
			File.Copy(Path.Combine(data, "settings.txt"), Path.Combine(copy, "settings.txt"));
			using (var device = new DeviceSession(data))
			{
				device.WaitFor("toolbar: [Unpair]");
				device.Send("tap Unpair");
				device.WaitFor("alert: Unpair device:");
				device.Send("tap OK");
				device.WaitFor("page: ScanningPairingPage");
				device.WaitFor("alert: Oak: This device has been unpaired.");
			}
			using (var device = new DeviceSession(copy))
			{
				device.WaitFor("button: [Log in to Oak]");
				device.Send("tap Log in to Oak");
				device.WaitFor("alert: Oak: This device's access to the intranet has been revoked.");
			}
		}

		[Fact]
		public void UnreachableServerReturnsToLoginPageWithItsMessage()
		{
			string data = DeviceSession.PairedAndClosed("ann");
			string settings = Path.Combine(data, "settings.txt");
			// nohost is an address the app cannot reach, so the access check ends in a connection
			// error.
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("BaseUrl=oak", "BaseUrl=nohost"));
			using (var device = new DeviceSession(data))
			{
				device.WaitFor("button: [Log in to Oak]");
				device.Send("tap Log in to Oak");
				string seen = device.WaitFor("alert: Oak: There was an error when contacting the server.");
				// Only the last screen print before the alert is checked, so an earlier LoginPage
				// print cannot make the test pass.
				Assert.Contains("page: LoginPage", seen.Substring(seen.LastIndexOf("---- screen ----")));
			}
		}
	}
}
