/*
 * Defines the pairing failure codes, whose int values PairedDTO stores, and a plain pairing
 * request that holds URLs, a token, a code and a manual flag.
 */
using System;
using System.Security.Cryptography;

namespace Ralletix.Mobile.Shared
{
	public enum PairingErrorCode
	{
		NoError = 0,
		NoToken = 1,
		TokenTimeout = 2,
		UserDisabled = 3,
		UserDeleted = 4,
		AppDisabled = 5,
		UserNoPermission = 6,
		NoUser = 7,
		ServerError = 8,
		IPBlocked = 9
	}

	public class PairingDTO
	{
		public string BaseUrl { get; set; }
		public string RelativeUrl { get; set; }
		public Guid Token { get; set; }
		public string Code { get; set; }
		public bool Manual { get; set; }
	}
}
