// Stand-in for Xam.Plugins.Settings (not served by any registry here): a real key-value store, one JSON file per
// settings file name, kept on disk in CrossSettings.Folder so that the app remembers its user between starts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
	public interface ISettings
	{
		string GetValueOrDefault(string key, string defaultValue, string fileName = null);
		bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
		int GetValueOrDefault(string key, int defaultValue, string fileName = null);
		DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);
		bool AddOrUpdateValue(string key, string value, string fileName = null);
		bool AddOrUpdateValue(string key, bool value, string fileName = null);
		bool AddOrUpdateValue(string key, int value, string fileName = null);
		bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
		void Remove(string key, string fileName = null);
		void Clear(string fileName = null);
	}
}

namespace Plugin.Settings
{
	public static class CrossSettings
	{
		static readonly FileSettings _current = new FileSettings();

		/// <summary>Where the settings files live (the phone sets it to its data folder).</summary>
		public static string Folder { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), ".phone-data");

		public static ISettings Current => _current;

		sealed class FileSettings : ISettings
		{
			readonly object _lock = new object();

			static string PathOf(string fileName) => Path.Combine(Folder, (fileName ?? "Settings") + ".json");

			Dictionary<string, string> Load(string fileName)
			{
				var path = PathOf(fileName);
				return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
			}

			void Save(string fileName, Dictionary<string, string> values)
			{
				Directory.CreateDirectory(Folder);
				File.WriteAllText(PathOf(fileName), JsonConvert.SerializeObject(values, Formatting.Indented));
			}

			T Get<T>(string key, T defaultValue, string fileName, Func<string, T> parse)
			{
				lock (_lock)
				{
					return Load(fileName).TryGetValue(key, out var text) ? parse(text) : defaultValue;
				}
			}

			bool Set(string key, string text, string fileName)
			{
				lock (_lock)
				{
					var values = Load(fileName);
					values[key] = text;
					Save(fileName, values);
					return true;
				}
			}

			public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue, fileName, t => t);
			public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, fileName, bool.Parse);
			public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue, fileName, t => int.Parse(t, CultureInfo.InvariantCulture));
			public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) => Get(key, defaultValue, fileName, t => DateTime.Parse(t, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
			/// <summary>
			/// A null value is stored as null under the key, and a later GetValueOrDefault returns
			/// that null instead of the default; Xam.Plugins.Settings removes the key when the
			/// value is null.
			/// </summary>
			public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);
			public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value.ToString(), fileName);
			public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value.ToString(CultureInfo.InvariantCulture), fileName);
			public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) => Set(key, value.ToString("o", CultureInfo.InvariantCulture), fileName);

			public void Remove(string key, string fileName = null)
			{
				lock (_lock)
				{
					var values = Load(fileName);
					if (values.Remove(key))
					{
						Save(fileName, values);
					}
				}
			}

			public void Clear(string fileName = null)
			{
				lock (_lock)
				{
					File.Delete(PathOf(fileName));
				}
			}
		}
	}
}
