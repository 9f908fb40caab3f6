/*
 * Tests of the ways into pairing on a fresh device folder: scanning a QR image, cancelling a scan,
 * and typing the address and code, plus the alerts shown for missing, wrong or expired input.
 */
using Xunit;

namespace Ralletix.Mobile.Tests
{
	public class PairingTests
	{
		[Fact]
		public void ScanningTheTenantsQrCodePairsAndShowsThePortal()
		{
			using (var device = new DeviceSession(DeviceSession.NewFolder()))
			{
				device.WaitFor("button: [Scan QR code]");
				device.Send("tap Scan QR code");
				device.WaitFor("camera: scanning");
				// The app logo is an image without a QR code, so the scanner has to report that
				// and keep scanning.
				device.Send("camera " + System.IO.Path.Combine(DeviceSession.Root, "002_RalletixMobileCore/src/Images/logo.png"));
				device.WaitFor("camera: no code found");
				device.Send("camera " + Tenant.NewPairing("ann").Qr);
				device.WaitFor("web: https://oak.tenants.example/ \"Home\"");
				device.WaitFor("Welcome, ann.");
			}
		}

		[Fact]
		public void CancellingTheScanStopsTheLoader()
		{
			using (var device = new DeviceSession(DeviceSession.NewFolder()))
			{
				device.WaitFor("button: [Scan QR code]");
				device.Send("tap Scan QR code");
				device.WaitFor("camera: scanning");
				device.Send("tap Cancel");
				// Screen polls until no loader is printed; the asserts fail if it still shows
				// after ten seconds.
				string screen = device.Screen(text => !text.Contains("loader"));
				Assert.DoesNotContain("loader", screen);
				Assert.DoesNotContain("camera", screen);
			}
		}

		[Fact]
		public void ExpiredQrCodeShowsTheServersErrorOnThePairingPage()
		{
			using (var device = new DeviceSession(DeviceSession.NewFolder()))
			{
				device.WaitFor("button: [Scan QR code]");
				device.Send("tap Scan QR code");
				device.WaitFor("camera: scanning");
				// The -1 asks for a pairing that has already expired, so the server answers with
				// its timeout error.
				device.Send("camera " + Tenant.NewPairing("ann", -1).Qr);
				device.WaitFor("alert: Oak: The pairing code has expired.");
			}
		}

		[Fact]
		public void ManualPairingChecksItsInputAndShowsAWrongCode()
		{
			using (var device = new DeviceSession(DeviceSession.NewFolder()))
			{
				device.WaitFor("button: [I can't scan a code]");
				device.Send("tap I can't scan a code");
				// Each attempt reopens the manual page and fills one field or both, so each alert
				// names the field that was checked.
				device.Send("type 1 oak");
				device.Send("tap Pair device");
				device.WaitFor("alert: Oak: Please enter the pairing code.");
				device.Send("tap OK");
				device.Send("tap I can't scan a code");
				device.Send("type 2 123");
				device.Send("tap Pair device");
				device.WaitFor("alert: Oak: Please enter your intranet's address.");
				device.Send("tap OK");
				device.Send("tap I can't scan a code");
				device.Send("type 1 oak");
				device.Send("type 2 000000");
				device.Send("tap Pair device");
				device.WaitFor("alert: Oak: The pairing code is not valid.");
			}
		}

		[Fact]
		public void TypingTheAddressAndCodePairs()
		{
			using (var device = DeviceSession.Paired("ann"))
			{
				Assert.Contains("BaseUrl=oak", System.IO.File.ReadAllText(System.IO.Path.Combine(device.AppData, "settings.txt")));
			}
		}
	}
}
