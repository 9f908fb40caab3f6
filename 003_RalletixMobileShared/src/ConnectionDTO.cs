/*
 * A plain property bag for a device connection, with no serialisation logic; encryption is on
 * unless a caller sets WithEncryption to false.
 */
using System;

namespace Ralletix.Mobile.Shared
{
	public class ConnectionDTO
	{
		public Guid Token { get; set; }
		public string TokenValue { get; set; }
		public bool ManualPairing { get; set; }
		public Guid DeviceId { get; set; }
		public string Platform { get; set; }
		public string Description { get; set; }
		public string PublicKey { get; set; }
		public string PNSToken { get; set; }

		public bool WithEncryption { get; set; } = true;
	}
}
