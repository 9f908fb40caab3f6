/*
 * Unit tests, run in the test process, of app-side rules: how URLs are normalised and which
 * settings survive a revoke.
 */
using System;
using System.IO;
using Ralletix.Mobile.Core;
using Ralletix.Mobile.Core.Extensions;
using Xunit;

namespace Ralletix.Mobile.Tests
{
	public class CoreRuleTests
	{
		public CoreRuleTests()
		{
			// xUnit builds a new instance for each test, so each test sets OAK_APP_DATA to a new
			// folder path.
			var folder = Path.Combine(Path.GetTempPath(), "oak-tests-" + Guid.NewGuid());
			Environment.SetEnvironmentVariable("OAK_APP_DATA", folder);
		}

		[Fact]
		public void UrlHelperAddsSchemeAndTenantSuffix()
		{
			Assert.Equal("https://oak.tenants.example", "oak".ForceUrl());
			Assert.Equal("https://oak.tenants.example", "https://oak".ForceUrl());
			Assert.Equal("https://intranet.acme.com", "intranet.acme.com".ForceUrl());
			Assert.Null("".ForceUrl());

			Settings.BaseUrl = "https://oak.tenants.example";
			Assert.Equal("oak.tenants.example", UrlHelper.GetTenantUrlWithoutProtocol());
			Assert.Equal("/Home?x=1", UrlHelper.StripBaseUrlFromUrl("https://oak.tenants.example/Home?x=1"));
			Assert.Equal("https://other.com/a", UrlHelper.StripBaseUrlFromUrl("https://other.com/a"));
			Assert.Equal("/Home?a=1&b=2", UrlHelper.AddToQueryString("/Home?a=1", "b=2"));
			Assert.Equal("/Home?b=2", UrlHelper.AddToQueryString("/Home", "b=2"));
		}

		[Fact]
		public void RevokeClearsAccessButKeepsDeviceAndTenantKey()
		{
			var device = Guid.NewGuid();
			Settings.DeviceGuid = device;
			Settings.TenantRsa = "tenant-key";
			Settings.AccessGuid = Guid.NewGuid();
			Settings.BaseUrl = "oak";
			Settings.UserRsa = "user-key";
			Settings.AuthCookie = "session";
			Settings.HasAccess = true;
			Settings.AccessWasRevoked = true;

			Settings.Revoke(false);

			Assert.Equal(device, Settings.DeviceGuid);
			Assert.Equal("tenant-key", Settings.TenantRsa);
			Assert.True(Settings.AccessWasRevoked);
			Assert.Equal(Guid.Empty, Settings.AccessGuid);
			// Joining the three strings checks in one assert that all of them were cleared to
			// empty.
			Assert.Equal("", Settings.BaseUrl + Settings.UserRsa + Settings.AuthCookie);
			Assert.False(Settings.HasAccess);
		}
	}
}
