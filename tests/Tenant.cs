/*
 * Test helpers call the tenant server's admin endpoints and block on each request until the reply
 * text arrives.
 */
using System.Net.Http;

namespace Ralletix.Mobile.Tests
{
	/// <summary>The tenant server stand-in's admin calls (stubs/TenantServer/start.sh runs it).</summary>
	public static class Tenant
	{
		private static readonly HttpClient _client = new HttpClient();

		public static string Get(string pathAndQuery)
		{
			return _client.GetStringAsync("https://oak.tenants.example" + pathAndQuery).Result;
		}

		public static (string Code, string Qr) NewPairing(string user, int minutes = 10)
		{
			var lines = Get("/Admin/NewPairing?user=" + user + "&minutes=" + minutes).Split('\n');
			// Expects at least two reply lines, "code: …" then "qr: …", and strips each prefix.
			return (lines[0].Substring("code: ".Length), lines[1].Substring("qr: ".Length));
		}
	}
}
