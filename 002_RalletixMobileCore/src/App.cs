using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Ralletix.Mobile.Core.Extensions;
using Ralletix.Mobile.Core.Language;
using Ralletix.Mobile.Shared;
using Xamarin.Forms;

namespace Ralletix.Mobile.Core
{
	/// <summary>
	/// The Forms application: its one page is the PrimaryView, over which the loading, pairing and
	/// login pages are pushed.
	/// </summary>
	public class App : Application
	{
		public static Styles Styles;
		public static bool initialiseLoginFinished;
		public static bool canHideLoader;
		public static bool isRevoking;
		public static bool IsInitialising = true;
		public static bool NavigatingToNotification;

		private static PrimaryView _mainView;

		public static INotificationRegistration NotificationWrapper
		{
			get { return DependencyService.Get<INotificationRegistration>(); }
		}

		public static ICustomCookieManager CustomCookieManager
		{
			get { return DependencyService.Get<ICustomCookieManager>(); }
		}

		public static ICustomDownloadManager CustomDownloadManager
		{
			get { return DependencyService.Get<ICustomDownloadManager>(); }
		}

		public static IDataEncrpytion EncryptionProvider
		{
			get { return DependencyService.Get<IDataEncrpytion>(); }
		}

		public static IDeviceLogger DeviceLogger
		{
			get { return DependencyService.Get<IDeviceLogger>(); }
		}

		public App()
		{
			Styles = new Styles();
			_mainView = new PrimaryView();
			MainPage = _mainView;
		}

		/// <summary>
		/// Runs once, when the activity first resumes: migrates old settings, carries out a revoke
		/// that arrived while the app was in the background, and shows the login page of a paired
		/// device or the pairing page.
		/// </summary>
		public void Initialise()
		{
			IsInitialising = false;
			Settings.MigrateOldSettings();

			if (Settings.RevokedFromNotificationNotForeground)
			{
				RevokeAccess(false);
				return;
			}

			EnsureDeviceKey();

			if (Settings.HasAccess)
			{
				_mainView.ShowLoginPage();
			}
			else
			{
				_mainView.ShowPairingPage();
			}
		}

		private static void EnsureDeviceKey()
		{
			if (string.IsNullOrEmpty(Settings.DeviceRsa))
			{
				EncryptionProvider.GenerateAndStoreNewKey();
			}
		}

		public static string GetEncryptedSerialisedAccessDto()
		{
			var dto = new AccessDTO() { accessGuid = Settings.AccessGuid, deviceId = Settings.DeviceGuid };
			return JsonConvert.SerializeObject(EncryptionProvider.EncryptData(dto.ToBytes()));
		}

		/// <summary>
		/// Posts the encrypted access DTO to a tenant endpoint and returns the response body.
		/// </summary>
		internal static string PostAccessDto(string relativeUrl)
		{
			var content = new FormUrlEncodedContent(new Dictionary<string, string>
			{
				{ "accessDto", GetEncryptedSerialisedAccessDto() }
			});

			var response = new HttpService().CreateHttpClient().PostAsync(UrlHelper.GetTenantUrl() + relativeUrl, content).Result;
			response.EnsureSuccessStatusCode();
			return response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>
		/// Asks the tenant whether this device's access is still valid. An access the tenant no longer
		/// knows is revoked; any other failure goes back to the login page with its message.
		/// </summary>
		public static bool ValidateAccessAndAct(bool act)
		{
			ValidationDTO validation;

			try
			{
				validation = JsonConvert.DeserializeObject<ValidationDTO>(PostAccessDto("/Pairing/ValidateAccess"));
			}
			catch (Exception)
			{
				validation = new ValidationDTO(ValidationError.ServerUnreachable, string.Empty);
			}

			if (validation.Valid)
			{
				Settings.LastTimeValidated = DateTime.Now;
				return true;
			}

			if (act)
			{
				switch (validation.GetError())
				{
					case ValidationError.NoDevice:
					case ValidationError.NoUser:
						RevokeAccess(true);
						break;
					case ValidationError.IPBlocked:
						_mainView.ShowLoginPage(Strings.IpBlocked);
						break;
					case ValidationError.AppDisabled:
						_mainView.ShowLoginPage(Strings.PairingError_AppDisabled);
						break;
					case ValidationError.UserDisabled:
						_mainView.ShowLoginPage(Strings.PairingError_UserDisabled);
						break;
					default:
						_mainView.ShowLoginPage(Strings.ThereWasAnErrorWhenContactingTheServer);
						break;
				}
			}

			return false;
		}

		/// <summary>
		/// Drops this device's access and its notifications, then shows the pairing page once the
		/// portal session has been logged out.
		/// </summary>
		public static void RevokeAccess(bool setRevokeFlag, bool manual = false, bool showLoading = true)
		{
			isRevoking = true;
			string baseUrl = Settings.BaseUrl;

			if (showLoading)
			{
				_mainView.ShowLoadingPage();
				_mainView.UpdateLoadingText(Strings.UnpairingDevice);
			}

			Settings.Revoke(setRevokeFlag);
			NotificationWrapper.Deregister();
			EnsureDeviceKey();

			_mainView.RevokeAccess(baseUrl, manual);
		}

		public static void RevokeFromNotification()
		{
			RevokeAccess(false);
		}

		public static void ResetNotificationCountOnServer()
		{
			try
			{
				PostAccessDto("/Notification/ResetCount");
			}
			catch (Exception e)
			{
				DeviceLogger.LogException("Error", "OakIntranet", "Could not reset the notification count", e);
			}
		}

		public static void NavigateToNotification(string guid)
		{
			OpenPortalPage("/Notification/Open?guid=" + Uri.EscapeDataString(guid));
		}

		public static void NavigateToGroupNotification(string groupId, int groupType, string guid)
		{
			NotificationWrapper.ReadAllInGroup(groupId);
			OpenPortalPage("/Notification/OpenGroup?groupId=" + Uri.EscapeDataString(groupId) + "&groupType=" + groupType + "&guid=" + Uri.EscapeDataString(guid ?? string.Empty));
		}

		/// <summary>
		/// A deep link names a portal page after the app's scheme, e.g.
		/// "com.lornelia.oak.mobile://News/5" opens "/News/5".
		/// </summary>
		public static void ProcessDeepLink(string url)
		{
			if (url.StartsWith(Constants.URLComponents.AppInstigationScheme, StringComparison.OrdinalIgnoreCase))
			{
				OpenPortalPage("/" + url.Substring(Constants.URLComponents.AppInstigationScheme.Length).TrimStart('/'));
			}
		}

		/// <summary>
		/// Opens a portal page on a paired device, signing in first when needed; the start-up pages
		/// are skipped, since the page is what the user asked for.
		/// </summary>
		private static void OpenPortalPage(string uri)
		{
			if (Settings.HasAccess)
			{
				IsInitialising = false;
				NavigatingToNotification = true;
				_mainView.StartNotificationNavigation();
				_mainView.ChangeUri(uri);
			}
		}
	}
}
