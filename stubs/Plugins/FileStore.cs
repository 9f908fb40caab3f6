// Stand-in for the storage behind Plugin.Settings and Plugin.SecureStorage (not served on NuGet):
// a key/value file under the app-data folder that the OAK_APP_DATA setting names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Plugins
{
	public static class AppData
	{
		public static string Folder
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable("OAK_APP_DATA");
				if (string.IsNullOrEmpty(folder))
				{
					folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "oak-mobile");
				}
				Directory.CreateDirectory(folder);
				return folder;
			}
		}
	}

	/// <summary>
	/// Each Get and Set reads the whole file from disk again, unlike SharedPreferences, which
	/// Plugin.Settings uses on Android and which keeps values in memory.
	/// </summary>
	public class FileStore
	{
		private static readonly object _locker = new object();
		private readonly string _name;

		public FileStore(string name)
		{
			_name = name;
		}

		private string FilePath
		{
			get { return Path.Combine(AppData.Folder, _name); }
		}

		private Dictionary<string, string> Read()
		{
			var values = new Dictionary<string, string>();
			if (File.Exists(FilePath))
			{
				foreach (var line in File.ReadAllLines(FilePath).Where(l => l.Contains("=")))
				{
					var parts = line.Split(new[] { '=' }, 2);
					values[Uri.UnescapeDataString(parts[0])] = Uri.UnescapeDataString(parts[1]);
				}
			}
			return values;
		}

		public string Get(string key)
		{
			lock (_locker)
			{
				string value;
				return Read().TryGetValue(key, out value) ? value : null;
			}
		}

		public void Set(string key, string value)
		{
			lock (_locker)
			{
				var values = Read();
				values[key] = value ?? string.Empty;
				File.WriteAllLines(FilePath, values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
			}
		}
	}
}
