/*
 * Carries a push-notification token update for an access GUID and device GUID pair. It is
 * serialised as an int32 version, the two GUIDs as strings, then the token, and the byte
 * constructor reads these back in the same order.
 */
using System;
using System.IO;

namespace Ralletix.Mobile.Shared
{
	public class PNSUpdateDto
	{
		private const int SERIALISATION_VERSION = 1;

		public Guid accessGuid { get; set; }
		public Guid deviceId { get; set; }
		public string PNSToken { get; set; }


		public byte[] ToBytes()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			bw.Write(SERIALISATION_VERSION);
			bw.Write(accessGuid.ToString());
			bw.Write(deviceId.ToString());

			// PNSToken must be non-null here, because BinaryWriter.Write(string) throws on null.
			bw.Write(this.PNSToken);

			bw.Flush();

			return ms.ToArray();
		}

		public PNSUpdateDto()
		{}

		public PNSUpdateDto(byte[] bytes)
		{
			MemoryStream ms = new MemoryStream(bytes);
			BinaryReader br = new BinaryReader(ms);

			int version = br.ReadInt32();
			accessGuid = new Guid(br.ReadString());
			deviceId = new Guid(br.ReadString());
			this.PNSToken = br.ReadString();
		}
	}
}
