/*
 * Reports a validation outcome together with a site name and three URL lists, which stay null when
 * they are not passed. The error is set only in the constructor. Valid is true only for NoError,
 * and Error returns the same value as an int.
 */
namespace Ralletix.Mobile.Shared
{
	/// <summary>
	/// Members after NoError take sequential values, for example AppDisabled is 1 and App_Timeout
	/// is 10, so adding a member in the middle changes every later number that Error returns.
	/// </summary>
	public enum ValidationError
	{
		NoError = 0,
		AppDisabled,
		NoDevice,
		NoUser,
		UserDisabled,
		App_DataMissing,
		App_ServerError,
		IPBlocked,
		ServerUnreachable,
		AccountLocked,
		App_Timeout
	}

	public class ValidationDTO
	{
		private ValidationError _error;

		public bool Valid
		{ 
			get
			{
				return _error == ValidationError.NoError;
			} 
		}

		public string SiteName { get; set; }

		public string[] WhiteList { get; set; }
		public string[] IgnoreList { get; set; }
		public string[] DownloadList { get; set; }

		public int Error
		{
			get
			{
				return (int)_error;
			}
		}

		public ValidationDTO(ValidationError error, string siteName, string[] whitelist = null, string[] ignoreList = null, string[] downloadList = null)
		{
			_error = error;
			this.SiteName = siteName;
			this.WhiteList = whitelist;
			this.IgnoreList = ignoreList;
			this.DownloadList = downloadList;
		}

		public ValidationError GetError()
		{
			return _error;
		}
	}
}
