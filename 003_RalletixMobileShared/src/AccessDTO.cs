/*
 * Holds an access GUID and a device GUID and converts them to and from bytes: an int32 version,
 * then each GUID as a length-prefixed string. The byte constructor reads them in the order ToBytes
 * writes them.
 */
using System;
using System.IO;

namespace Ralletix.Mobile.Shared
{
	public class AccessDTO
	{
		private const int SERIALISATION_VERSION = 1;

		public Guid accessGuid { get; set; }
		public Guid deviceId { get; set; }


		public byte[] ToBytes()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			bw.Write(SERIALISATION_VERSION);
			bw.Write(accessGuid.ToString());
			bw.Write(deviceId.ToString());

			bw.Flush();

			return ms.ToArray();
		}

		public AccessDTO()
		{}
		
		public AccessDTO(byte[] bytes)
		{
			MemoryStream ms = new MemoryStream(bytes);
			BinaryReader br = new BinaryReader(ms);

			// The version is read only to move past it, and it does not change how the later
			// fields are read.
			int version = br.ReadInt32();
			accessGuid = new Guid(br.ReadString());
			deviceId = new Guid(br.ReadString());
		}
	}
}
