// Stand-in for Plugin.Settings (not served on NuGet): typed values kept in settings.txt under the
// app-data folder, so a second start of the app reads what the first stored.
using System;
using System.Globalization;

namespace Plugin.Settings.Abstractions
{
	public interface ISettings
	{
		T GetValueOrDefault<T>(string key, T defaultValue);
		bool AddOrUpdateValue<T>(string key, T value);
	}
}

namespace Plugin.Settings
{
	using Plugin.Settings.Abstractions;

	public static class CrossSettings
	{
		public static ISettings Current { get; } = new FileSettings();
	}

	internal class FileSettings : ISettings
	{
		private readonly Plugins.FileStore _store = new Plugins.FileStore("settings.txt");

		public T GetValueOrDefault<T>(string key, T defaultValue)
		{
			string text = _store.Get(key);
			if (text == null)
			{
				return defaultValue;
			}
			if (typeof(T) == typeof(Guid))
			{
				return (T)(object)Guid.Parse(text);
			}
			if (typeof(T) == typeof(DateTime))
			{
				return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
			return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
		}

		public bool AddOrUpdateValue<T>(string key, T value)
		{
			string text = value is DateTime ? ((DateTime)(object)value).ToString("o") : Convert.ToString(value, CultureInfo.InvariantCulture);
			_store.Set(key, text);
			return true;
		}
	}
}
