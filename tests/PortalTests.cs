/*
 * Walks one paired device through the portal: signing in again after the server drops every
 * session, the loader during navigation, going back, a download, an outside link, uploads, and
 * signing out.
 */
using Xunit;

namespace Ralletix.Mobile.Tests
{
	public class PortalTests
	{
		[Fact]
		public void PortalSignsInAgainDownloadsOpensOutsideLinksUploadsAndSignsOut()
		{
			using (var device = DeviceSession.Paired("ann"))
			{
				// Clearing every session makes the next link land on the login redirect, and the
				// app signs in again with its stored access.
				Tenant.Get("/Admin/ExpireSessions");
				device.Send("link Documents");
				device.WaitFor("label: Logging you in...");
				device.WaitFor("web: https://oak.tenants.example/Documents \"Documents\"");
				device.Send("link Home");
				Assert.Contains("loader", device.WaitFor("web: https://oak.tenants.example/ \"Home\""));
				Assert.DoesNotContain("loader", device.Screen(text => !text.Contains("loader")));
				device.Send("back");
				device.WaitFor("web: https://oak.tenants.example/Documents \"Documents\"");
				device.Send("link Home");
				device.WaitFor("web: https://oak.tenants.example/ \"Home\"");

				device.Send("link Download report");
				device.WaitFor("download complete:");
				device.Send("link Outside site");
				device.WaitFor("browser opened: https://www.example.org/");

				device.Send("link Upload a file");
				device.WaitFor("file input");
				// A path that does not exist leaves the file chooser empty; the test's own
				// assembly is a file that surely exists.
				device.Send("upload missing.txt");
				device.WaitFor("file chooser: nothing chosen");
				device.Send("upload " + typeof(PortalTests).Assembly.Location);
				device.WaitFor("Received Ralletix.Mobile.Tests.dll");

				device.Send("link Home");
				device.WaitFor("\"Home\"");
				device.Send("link Sign out");
				device.WaitFor("page: LoginPage");
			}
		}
	}
}
