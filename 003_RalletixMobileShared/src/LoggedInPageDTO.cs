/*
 * Carries the logo URL, user name and tenant name for a logged-in page. They are serialised as an
 * int32 version followed by the three strings in a fixed order, and the byte constructor reads
 * them in that same order.
 */
using System.IO;

namespace Ralletix.Mobile.Shared
{
	public class LoggedInPageDTO
	{
		private const int SERIALISATION_VERSION = 1;

		public string LogoUrl { get; set; }
		public string UserName { get; set; }
		public string TenantName { get; set; }


		public byte[] ToBytes()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			bw.Write(SERIALISATION_VERSION);
			// BinaryWriter.Write(string) throws on null, so all three strings must be set before
			// ToBytes is called.
			bw.Write(LogoUrl);
			bw.Write(UserName);
			bw.Write(TenantName);

			bw.Flush();

			return ms.ToArray();
		}

		public LoggedInPageDTO()
		{}
		
		public LoggedInPageDTO(byte[] bytes)
		{
			MemoryStream ms = new MemoryStream(bytes);
			BinaryReader br = new BinaryReader(ms);

			int version = br.ReadInt32();
			LogoUrl = br.ReadString();
			UserName = br.ReadString();
			TenantName = br.ReadString();
		}
	}
}
