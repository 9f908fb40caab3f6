// Stand-in for Plugin.SecureStorage (not served on NuGet): values kept in securestorage.txt under
// the app-data folder; no keystore encryption.
namespace Plugin.SecureStorage
{
	public interface ISecureStorage
	{
		string GetValue(string key, string defaultValue = null);
		bool SetValue(string key, string value);
	}

	public static class CrossSecureStorage
	{
		public static ISecureStorage Current { get; } = new FileSecureStorage();
	}

	internal class FileSecureStorage : ISecureStorage
	{
		private readonly Plugins.FileStore _store = new Plugins.FileStore("securestorage.txt");

		public string GetValue(string key, string defaultValue = null)
		{
			return _store.Get(key) ?? defaultValue;
		}

		public bool SetValue(string key, string value)
		{
			_store.Set(key, value);
			return true;
		}
	}
}
