/*
 * Carries the result of pairing: two identity GUIDs, display strings, key strings, an error code
 * and three URL lists. ToBytes always writes a version-2 record, and the byte constructor reads
 * both versions. A version-1 record ends after the error code, so its three lists come out empty.
 * The parameterless constructor sets every string to empty and every list to a new instance, so
 * ToBytes can run on a newly built object without hitting a null string or list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralletix.Mobile.Shared
{
	public class PairedDTO
	{
		private const int SERIALISATION_VERSION = 2;

		public Guid Token { get; set; }
		public Guid UserKey { get; set; }
		public string UserName { get; set; }
		public string IntranetName { get; set; }
		public string LogoUrl { get; set; }
		public string UserPrivateKey { get; set; }
		public string TenantPublicKey { get; set; }
		public PairingErrorCode ErrorCode { get; set; }

		public List<string> UrlWhitelist { get; set; }
		public List<string> UrlIgnoreList { get; set; }
		public List<string> UrlDownloadList { get; set; }

		public byte[] ToBytes()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			bw.Write(SERIALISATION_VERSION);
			bw.Write(Token.ToString());
			bw.Write(UserKey.ToString());
			bw.Write(UserName);
			bw.Write(IntranetName);
			bw.Write(LogoUrl);
			bw.Write(UserPrivateKey.ToString());
			bw.Write(TenantPublicKey.ToString());
			// The enum is written as its int value, for example TokenTimeout as 2.
			bw.Write((int)ErrorCode);
			// Each list is written as an int32 count followed by that many strings; a whitelist
			// with two URLs writes 2 and then both strings, and an empty list writes only 0.
			bw.Write(UrlWhitelist.Count);

			foreach (string url in UrlWhitelist)
			{
				bw.Write(url);
			}

			bw.Write(UrlIgnoreList.Count);

			foreach (string url in UrlIgnoreList)
			{
				bw.Write(url);
			}

			bw.Write(UrlDownloadList.Count);

			foreach (string url in UrlDownloadList)
			{
				bw.Write(url);
			}

			bw.Flush();

			return ms.ToArray();
		}

		public PairedDTO()
		{
			Token = Guid.Empty;
			UserKey = Guid.Empty;
			UserName = string.Empty;
			IntranetName = string.Empty;
			LogoUrl = string.Empty;
			UserPrivateKey = string.Empty;
			TenantPublicKey = string.Empty;
			UrlWhitelist = new List<string>();
			UrlIgnoreList = new List<string>();
			UrlDownloadList = new List<string>();
		}
		
		public PairedDTO(byte[] bytes)
		{
			MemoryStream ms = new MemoryStream(bytes);
			BinaryReader br = new BinaryReader(ms);

			int version = br.ReadInt32();
			Token = new Guid(br.ReadString());
			UserKey = new Guid(br.ReadString());
			UserName = br.ReadString();
			IntranetName = br.ReadString();
			LogoUrl = br.ReadString();
			UserPrivateKey = br.ReadString();
			TenantPublicKey = br.ReadString();
			// Parses the decimal text of the int back into the enum. Enum.Parse accepts numbers
			// that match no member, so a code such as 42 gives an unnamed PairingErrorCode value
			// instead of throwing.
			ErrorCode = (PairingErrorCode)Enum.Parse(typeof(PairingErrorCode), br.ReadInt32().ToString());

			// The lists are created before the version check, so a version-1 record still ends
			// with empty, non-null lists.
			UrlWhitelist = new List<string>();
			UrlIgnoreList = new List<string>();
			UrlDownloadList = new List<string>();

			if (version >= 2)
			{
				// The lists must be read in the order ToBytes writes them, whitelist, ignore and
				// then download, because each count applies only to the strings that follow it.
				int num = br.ReadInt32();

				for (int i = 0; i < num; i++)
				{
					UrlWhitelist.Add (br.ReadString());
				}

				num = br.ReadInt32();

				for (int i = 0; i < num; i++)
				{
					UrlIgnoreList.Add (br.ReadString());
				}

				num = br.ReadInt32();

				for (int i = 0; i < num; i++)
				{
					UrlDownloadList.Add (br.ReadString());
				}
			}
		}
	}
}
