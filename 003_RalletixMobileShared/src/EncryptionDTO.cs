/*
 * Pairs encrypted payload bytes with an encrypted AES key and stores each as an int32 length
 * followed by its bytes, data first. The byte constructor reads them back in the same order, and
 * unlike the versioned DTOs this layout has no version field.
 */
using System.IO;

namespace Ralletix.Mobile.Shared
{
	public class EncryptionDto
	{
		public byte[] EncryptedData { get; set; }
		public byte[] EncryptedAESKey { get; set; }


		public EncryptionDto()
		{}

		public EncryptionDto(byte[] serialisedDto)
		{
			MemoryStream ms = new MemoryStream(serialisedDto);
			BinaryReader br = new BinaryReader(ms);

			int len = br.ReadInt32();
			// If the input ends early, ReadBytes returns fewer than len bytes instead of throwing.
			this.EncryptedData = br.ReadBytes (len);

			len = br.ReadInt32();
			this.EncryptedAESKey = br.ReadBytes (len);
		}

		public byte[] ToBytes()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			// Both arrays must be set before this call, because .Length is read from each of them
			// directly.
			bw.Write(this.EncryptedData.Length);
			bw.Write(this.EncryptedData);

			bw.Write(this.EncryptedAESKey.Length);
			bw.Write(this.EncryptedAESKey);

			bw.Flush();

			return ms.ToArray();
		}
	}
}
