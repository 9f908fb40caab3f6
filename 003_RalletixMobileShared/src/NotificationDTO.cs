/*
 * Describes a push notification and its optional grouping and always writes it as a version-2
 * record. Both reading constructors go through ReadFromBinaryReader. The BinaryReader constructor
 * lets a caller read one notification from a larger stream and leaves the reader just after it.
 * Version-1 records are still accepted: the group fields are skipped and keep their defaults.
 */
using System;
using System.IO;

namespace Ralletix.Mobile.Shared
{
	public enum NotificationGroupType
	{
		None = 0,
		Chat = 1
	}

	public class NotificationDTO
	{
		private const int SERIALISATION_VERSION = 2;

		public string Title { get; set; }
		public string Text { get; set; }
		public Guid NotificationGuid { get; set; }
		public Guid GroupId { get; set; }
		public string GroupSummaryTitle { get; set; }
		public string GroupSummaryText { get; set; }
		/// <summary>
		/// Holds a NotificationGroupType as its int value, for example 1 for Chat.
		/// </summary>
		public int GroupType { get; set; }
		public bool Revoke { get; set; }

		public byte[] ToBytes()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			bw.Write(SERIALISATION_VERSION);
			bw.Write(Title);

			// Null optional strings are replaced with empty ones on the object itself, because
			// BinaryWriter rejects null; Title has no such replacement and must already be set.
			if (Text == null)
			{
				Text = string.Empty;
			}

			bw.Write(Text);
			bw.Write(NotificationGuid.ToString());
			bw.Write(GroupId.ToString());

			if (GroupSummaryTitle == null)
			{
				GroupSummaryTitle = string.Empty;
			}

			bw.Write(GroupSummaryTitle);

			if (GroupSummaryText == null)
			{
				GroupSummaryText = string.Empty;
			}

			bw.Write(GroupSummaryText);
			bw.Write(GroupType);
			bw.Write(Revoke);

			bw.Flush();

			return ms.ToArray();
		}

		public NotificationDTO(byte[] bytes)
		{
			MemoryStream ms = new MemoryStream(bytes);
			BinaryReader br = new BinaryReader(ms);

			ReadFromBinaryReader(br);
		}

		public NotificationDTO(BinaryReader br)
		{
			this.ReadFromBinaryReader(br);
		}

		public NotificationDTO()
		{}

		private void ReadFromBinaryReader(BinaryReader br)
		{
			int version = br.ReadInt32();
			Title = br.ReadString();
			Text = br.ReadString();
			NotificationGuid = new Guid(br.ReadString());

			// A version-1 record goes straight from NotificationGuid to Revoke, so GroupId stays
			// Guid.Empty, GroupType stays 0 and the two summary strings stay null.
			if (version >= 2)
			{
				GroupId = new Guid(br.ReadString());
				GroupSummaryTitle = br.ReadString();
				GroupSummaryText = br.ReadString();
				GroupType = br.ReadInt32();
			}

			Revoke = br.ReadBoolean();
		}
	}
}
