/*
 * Round-trip tests of the shared DTOs' byte forms. Hand-written version-1 layouts check that newer
 * readers fill defaults for fields that version 1 lacks. The assembly attribute turns off parallel
 * test runs, so tests that set environment variables or share the tenant never overlap.
 */
using System;
using System.IO;
using Ralletix.Mobile.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralletix.Mobile.Tests
{
	public class SharedDtoTests
	{
		[Fact]
		public void NotificationDtoRoundTripsAndReadsVersionOne()
		{
			// The null Text comes back as an empty string, as does the GroupSummaryText that was
			// never set.
			var dto = new NotificationDTO { Title = "Hi", Text = null, NotificationGuid = Guid.NewGuid(), GroupId = Guid.NewGuid(), GroupSummaryTitle = "{count} new", GroupType = 1, Revoke = true };
			var back = new NotificationDTO(dto.ToBytes());
			Assert.Equal(("Hi", "", dto.NotificationGuid, dto.GroupId, "{count} new", "", 1, true),
				(back.Title, back.Text, back.NotificationGuid, back.GroupId, back.GroupSummaryTitle, back.GroupSummaryText, back.GroupType, back.Revoke));

			var ms = new MemoryStream();
			var bw = new BinaryWriter(ms);
			var guid = Guid.NewGuid();
			// Version 1 holds the version number, then title, text, guid as a string and the
			// revoke flag, with no group fields.
			bw.Write(1); bw.Write("Old"); bw.Write("Text"); bw.Write(guid.ToString()); bw.Write(true);
			var old = new NotificationDTO(ms.ToArray());
			Assert.Equal(("Old", "Text", guid, Guid.Empty, 0, true), (old.Title, old.Text, old.NotificationGuid, old.GroupId, old.GroupType, old.Revoke));
		}

		[Fact]
		public void PairedDtoRoundTripsAndReadsVersionOne()
		{
			var dto = new PairedDTO { Token = Guid.NewGuid(), UserName = "ann", ErrorCode = PairingErrorCode.TokenTimeout };
			dto.UrlWhitelist.Add("https://a.example");
			dto.UrlDownloadList.Add("/files");
			var back = new PairedDTO(dto.ToBytes());
			Assert.Equal((dto.Token, "ann", PairingErrorCode.TokenTimeout), (back.Token, back.UserName, back.ErrorCode));
			Assert.Equal(new[] { "https://a.example" }, back.UrlWhitelist);
			Assert.Empty(back.UrlIgnoreList);
			Assert.Equal(new[] { "/files" }, back.UrlDownloadList);

			var ms = new MemoryStream();
			var bw = new BinaryWriter(ms);
			// The version-1 pairing layout is the version, token and user key as strings, then
			// five strings ending with the tenant public key, then the error code as an int, with
			// no URL lists.
			bw.Write(1); bw.Write(dto.Token.ToString()); bw.Write(Guid.Empty.ToString());
			foreach (var s in new[] { "ann", "Oak", "", "priv", "pub" }) bw.Write(s);
			bw.Write((int)PairingErrorCode.IPBlocked);
			var old = new PairedDTO(ms.ToArray());
			Assert.Equal(("Oak", "pub", PairingErrorCode.IPBlocked), (old.IntranetName, old.TenantPublicKey, old.ErrorCode));
			Assert.Empty(old.UrlWhitelist);
		}

		[Fact]
		public void OtherByteFormsRoundTrip()
		{
			var access = new AccessDTO { accessGuid = Guid.NewGuid(), deviceId = Guid.NewGuid() };
			var accessBack = new AccessDTO(access.ToBytes());
			Assert.Equal((access.accessGuid, access.deviceId), (accessBack.accessGuid, accessBack.deviceId));

			var pns = new PNSUpdateDto(new PNSUpdateDto { accessGuid = Guid.NewGuid(), PNSToken = "tok" }.ToBytes());
			Assert.Equal("tok", pns.PNSToken);

			var page = new LoggedInPageDTO(new LoggedInPageDTO { LogoUrl = "l", UserName = "u", TenantName = "t" }.ToBytes());
			Assert.Equal(("l", "u", "t"), (page.LogoUrl, page.UserName, page.TenantName));

			// Short arbitrary byte arrays are enough, because only the layout is tested and not
			// the encryption.
			var enc = new EncryptionDto(new EncryptionDto { EncryptedData = new byte[] { 1, 2, 3 }, EncryptedAESKey = new byte[] { 9 } }.ToBytes());
			Assert.Equal(new byte[] { 1, 2, 3 }, enc.EncryptedData);
			Assert.Equal(new byte[] { 9 }, enc.EncryptedAESKey);
		}
	}
}
