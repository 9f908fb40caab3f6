/*
 * Pairs the device with a server, either from a scanned QR payload (JSON of a PairingDTO) or from
 * a typed URL and code. Both entry points build a PairingDTO and call PairDevice. PairDevice uses
 * PairDeviceViaDto to POST the serialized connection data and decrypt the reply. It then either
 * turns the error code into a localized message or stores the returned token, keys and user
 * details in Settings. Settings.HasAccess gates the flow: while it is true, no request is sent and
 * success is reported.
 */
using Ralletix.Mobile.Core.Extensions;
using Ralletix.Mobile.Core.DTOs;
using Ralletix.Mobile.Shared;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using Ralletix.Mobile.Core.Language;

namespace Ralletix.Mobile.Core
{
	public class PairingController
	{
		public async Task<PairingResultDTO> GetDtoFromQRResult(string result)
		{
			if (!string.IsNullOrEmpty(result))
			{
				// The scanned text must be PairingDTO JSON. Deserialization errors are not caught
				// here and reach the caller.
				var dto = JsonConvert.DeserializeObject<PairingDTO>(result);
				dto.Manual = false;
				return await this.PairDevice(dto);
			}

			return null;
		}

		public async Task<PairingResultDTO> ManualInputSubmit(string inputCode, string inputUrl)
		{
			// A null, empty or whitespace-only URL is rejected before any request is made.
			if (string.IsNullOrEmpty(inputUrl) || string.IsNullOrWhiteSpace(inputUrl)) {
				return new PairingResultDTO() { Success = false, Message = Strings.PairingInvalidUrl };
			}

			while(inputUrl.StartsWith("https://")) {
				inputUrl = inputUrl.Substring("https://".Length);
			}	
			
			// Manual pairing sends the code as text, so Token stays Guid.Empty. RelativeUrl is
			// appended to the base URL when the request is built.
			var dto = new PairingDTO() {
				Manual = true,
				Token = Guid.Empty,
				Code = inputCode,
				BaseUrl = inputUrl,
				RelativeUrl = "/Pairing/PairDevice"
			};

			var pairResult = await this.PairDevice(dto);

			return pairResult;
		}

		/// <summary>
		/// Codes without a mapping, including NoError, produce an empty message.
		/// </summary>
		private string GetErrorCodeString(PairingErrorCode code) {
			switch(code) {
				case PairingErrorCode.AppDisabled: return Strings.PairingError_AppDisabled;
				case PairingErrorCode.NoToken: return Strings.PairingError_NoToken;
				case PairingErrorCode.NoUser: return Strings.PairingError_NoUser;
				case PairingErrorCode.ServerError: return Strings.ThereWasAnErrorWhenContactingTheServer;
				case PairingErrorCode.TokenTimeout: return Strings.PairingError_TokenTimeout;
				case PairingErrorCode.UserDeleted: return Strings.PairingError_UserDeleted;
				case PairingErrorCode.UserDisabled: return Strings.PairingError_UserDisabled;
				case PairingErrorCode.UserNoPermission: return Strings.PairingError_UserPermission;
				case PairingErrorCode.IPBlocked: return Strings.IpBlocked;
				default: return string.Empty;
			}
		}

		private async Task<PairingResultDTO> PairDevice(PairingDTO dto)
		{
			// When access is already granted, the block is skipped and success is returned.
			if (!Settings.HasAccess)
			{
				PairedDTO pairedDTO;
				try {
					pairedDTO = await this.PairDeviceViaDto(dto);
					// Success as soon as access is set, checked before the error code.
					if (Settings.HasAccess) {						
						return new PairingResultDTO() { Success = true };
					}
					else if (pairedDTO.ErrorCode != PairingErrorCode.NoError) {
						return new PairingResultDTO() { Success = false, Message = GetErrorCodeString(pairedDTO.ErrorCode)};
					}
				}
				catch (Exception) {
					// Any failure, whether network, blocking Result, deserialization or
					// decryption, is reported as a server-contact error.
					return new PairingResultDTO() { Success = false, Message = Strings.ThereWasAnErrorWhenContactingTheServer };
				}
				
				if(pairedDTO.Token == Guid.Empty) {
					return new PairingResultDTO() { Success = false, Message = Strings.PairingNoAccessGuid};
				}

				else {										
					// Stores the credentials, keys and user details. HasAccess is set only after
					// all other values are written, and PairingInProgress is cleared last.
					Settings.AccessGuid = pairedDTO.Token;
					Settings.BaseUrl = dto.BaseUrl.Trim();

					LogoController.UpdateLogo(pairedDTO.LogoUrl);
					Settings.TenantName = pairedDTO.IntranetName.Trim();
					Settings.UserGuid = pairedDTO.UserKey;
					Settings.UserName = pairedDTO.UserName.Trim();
					Settings.TenantRsa = pairedDTO.TenantPublicKey;
					Settings.UserRsa = pairedDTO.UserPrivateKey;
					Settings.HasAccess = true;
					Settings.PairingInProgress = false;
				}
			}

			return new PairingResultDTO() { Success = true };
		}

		private async Task<PairedDTO> PairDeviceViaDto(PairingDTO dto)
		{
			if (!Settings.HasAccess)
			{
				var dtoProvider = DependencyService.Get<IConnectionDtoProvider>().Get();

				// Manual mode sends the typed code as TokenValue with an empty Token. QR mode
				// sends the scanned Token with an empty TokenValue.
				if (dto.Manual)
				{
					dtoProvider.ManualPairing = true;
					dtoProvider.TokenValue = dto.Code;
					dtoProvider.Token = Guid.Empty;
				}
				else
				{
					dtoProvider.ManualPairing = false;
					dtoProvider.Token = dto.Token;
					dtoProvider.TokenValue = string.Empty;
				}

				// The device id is saved before the request, so it persists even if pairing fails.
				Settings.DeviceGuid = dtoProvider.DeviceId;

				string deviceToken = JsonConvert.SerializeObject(dtoProvider);

				// The serialized provider is posted as a single form field named "dto".
				var postData = new Dictionary<string, string>
				{
					{ "dto", deviceToken }
				};

				// formulate our HTTP POST
				HttpContent content = new FormUrlEncodedContent(postData);

				HttpService service = new HttpService();
				var client = service.CreateHttpClient();

				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				string url = dto.BaseUrl.Trim().ForceUrl();
				// The relative path is appended directly to the processed base URL.
				url += dto.RelativeUrl;

				// Result waits synchronously for the response. Transport failures surface as
				// exceptions that PairDevice catches.
				var response = client.PostAsync(url, content).Result;

				if (response.IsSuccessStatusCode)
				{
					// The body is a JSON-encoded byte array. It is decrypted by the app's
					// encryption provider and parsed into a PairedDTO.
					var returnToken = JsonConvert.DeserializeObject<byte[]>(await response.Content.ReadAsStringAsync());
					var realResponse = new PairedDTO(App.EncryptionProvider.DecryptDeviceData(returnToken));
					return realResponse;
				}
				else 
				{
					// A non-success status is logged with its code and reason, then mapped to
					// ServerError so that PairDevice shows the server-error message.
					App.DeviceLogger.Log("Error", "OakIntranet", "Pairing - Server responded with code: "
															+ response.StatusCode + ", " + response.ReasonPhrase);
					return new PairedDTO()
					{
						ErrorCode = PairingErrorCode.ServerError
					};
				}
			}

			// Reached only when access is already granted.
			return null;
		}
	}
}
