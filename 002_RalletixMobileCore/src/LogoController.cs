using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PCLStorage;
using Ralletix.Mobile.Core.Extensions;
using Ralletix.Mobile.Shared;
using Xamarin.Forms;

namespace Ralletix.Mobile.Core
{
	/// <summary>
	/// Keeps the tenant's logo, downloaded to local storage, and the branding shown on the login
	/// page.
	/// </summary>
	public static class LogoController
	{
		private const string LogoFileName = "downloadedLogo.jpg";

		/// <summary>
		/// The downloaded logo when there is one, else the bundled one.
		/// </summary>
		public static async Task<ImageSource> GetLogoSource()
		{
			var folder = FileSystem.Current.LocalStorage;

			if (!string.IsNullOrEmpty(Settings.LoginLogoUrl) && await folder.CheckExistsAsync(LogoFileName) == ExistenceCheckResult.FileExists)
			{
				var file = await folder.GetFileAsync(LogoFileName);
				return ImageSource.FromFile(file.Path);
			}

			return ImageSource.FromResource("Ralletix.Mobile.Core.Images.logo.png");
		}

		/// <summary>
		/// Downloads the logo at uri to local storage and keeps its address; an empty uri drops the
		/// downloaded logo.
		/// </summary>
		public static async Task UpdateLogo(string uri)
		{
			var folder = FileSystem.Current.LocalStorage;

			if (string.IsNullOrEmpty(uri))
			{
				Settings.LoginLogoUrl = string.Empty;

				if (await folder.CheckExistsAsync(LogoFileName) == ExistenceCheckResult.FileExists)
				{
					await (await folder.GetFileAsync(LogoFileName)).DeleteAsync();
				}
				return;
			}

			var bytes = await new HttpService().CreateHttpClient().GetByteArrayAsync(uri);
			var file = await folder.CreateFileAsync(LogoFileName, CreationCollisionOption.ReplaceExisting);

			using (var stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
			{
				await stream.WriteAsync(bytes, 0, bytes.Length);
			}

			Settings.LoginLogoUrl = uri;
		}

		/// <summary>
		/// Asks the tenant for the current logo, user and tenant names, and stores them.
		/// </summary>
		public static void UpdateBrandingInfo()
		{
			try
			{
				var encrypted = JsonConvert.DeserializeObject<byte[]>(App.PostAccessDto("/Pairing/BrandingInfo"));
				var branding = new LoggedInPageDTO(App.EncryptionProvider.DecryptDeviceData(encrypted));

				Settings.TenantName = branding.TenantName.Trim();
				Settings.UserName = branding.UserName.Trim();

				if (branding.LogoUrl != Settings.LoginLogoUrl)
				{
					UpdateLogo(branding.LogoUrl).Wait();
				}
			}
			catch (Exception e)
			{
				App.DeviceLogger?.LogException("Error", "OakIntranet", "Could not update the branding", e);
			}
		}
	}
}
