/*
 * Startup tests drive a device session by sending text commands and waiting for lines it prints.
 * They cover first launch, the camera-less path, settings migration, help navigation and back on
 * the root page. Each test starts from a new data folder. The first and third tests reuse their
 * folder to check what persists between sessions.
 */
using System;
using System.IO;
using Xunit;

namespace Ralletix.Mobile.Tests
{
	public class StartTests
	{
		[Fact]
		public void NewDeviceShowsLoadingThenScanPairingPageAndAgainOnSecondStart()
		{
			string data = DeviceSession.NewFolder();
			using (var device = new DeviceSession(data))
			{
				device.WaitFor("theme: MainTheme.Splash");
				device.WaitFor("page: LoadingPage");
				device.WaitFor("page: ScanningPairingPage");
				device.Send("quit");
				Assert.True(device.Exited());
			}
			// Reusing the folder checks that a device which quit before pairing still starts on
			// the scanning page.
			using (var device = new DeviceSession(data))
			{
				device.WaitFor("page: ScanningPairingPage");
			}
		}

		[Fact]
		public void DeviceWithoutCameraShowsManualPairingPage()
		{
			// The environment pair OAK_DEVICE_NO_CAMERA=1 makes the device report that it has no
			// camera.
			using (var device = new DeviceSession(DeviceSession.NewFolder(), "", ("OAK_DEVICE_NO_CAMERA", "1")))
			{
				string seen = device.WaitFor("page: ManualPairingPage");
				// The text returned by WaitFor is checked to show the scanning page never appeared
				// before the manual one.
				Assert.DoesNotContain("ScanningPairingPage", seen);
			}
		}

		[Fact]
		public void SettingsFromBeforeVersionOneAreMigratedOnce()
		{
			string data = DeviceSession.NewFolder();
			// Old settings keep HasAccess as the string "True"; the login button and the
			// upper-cased user name show they were read.
			File.WriteAllText(Path.Combine(data, "properties.json"),
				"{\"HasAccess\":\"True\",\"BaseUrl\":\"oak\",\"AccessGuid\":\"" + Guid.NewGuid() + "\",\"UserName\":\"ann\",\"TenantName\":\"Oak\"}");
			using (var device = new DeviceSession(data))
			{
				string seen = device.WaitFor("button: [Log in to Oak]");
				Assert.Contains("label: ANN", seen);
			}
			// Once the session ends, the old file is emptied and SettingsVersion=2 is recorded, so
			// a later start has nothing left to migrate.
			Assert.Equal("{}", File.ReadAllText(Path.Combine(data, "properties.json")));
			Assert.Contains("SettingsVersion=2", File.ReadAllText(Path.Combine(data, "settings.txt")));
		}

		[Fact]
		public void HelpOpensFromPairingToolbarAndBackReturns()
		{
			using (var device = new DeviceSession(DeviceSession.NewFolder()))
			{
				device.WaitFor("toolbar: [HELP]");
				device.Send("tap HELP");
				device.WaitFor("page: HelpScreen");
				device.WaitFor("Pairing this device");
				device.Send("back");
				device.WaitFor("page: ScanningPairingPage");
			}
		}

		[Fact]
		public void BackOnRootPairingPageClosesTheApp()
		{
			using (var device = new DeviceSession(DeviceSession.NewFolder()))
			{
				device.WaitFor("page: ScanningPairingPage");
				device.Send("back");
				device.WaitFor("app closed");
				Assert.True(device.Exited());
			}
		}
	}
}
