/*
 * Holds one flat table of translated strings and serves MvvmCross text lookups from it.
 * LoadJsonFromResource reads a JSON object of string pairs and hands it to LoadJsonFromText, which
 * merges it into the table. It prefers a file under the app data directory over the resource
 * embedded in the Ralvolix.Core assembly. When the text came from a downloaded file and the
 * current language name is not "en", keys still missing are filled first from a downloaded en file
 * beside it, then from the embedded English file. GetText and TryGetText then read entries,
 * optionally applying string.Format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MvvmCross.Exceptions;
using MvvmCross.Localization;
using MvvmCross.Plugin.JsonLocalization;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Ralvolix.Core.Localisation
{
	/// <summary>
	/// Pairs a culture name with its key-to-text dictionary.
	/// </summary>
	public class DownloadedTranslation
	{
		public string Culture { get; set; }
		public Dictionary<string, string> Translations { get; set; }

	}

	public class FileTextProvider : IMvxTextProvider, IMvxJsonDictionaryTextLoader
	{
		/// <summary>
		/// Keyed by the JSON key exactly as written; the typeKey passed to loaders is not part of
		/// the stored key.
		/// </summary>
		private readonly Dictionary<string, string> _entries = new();
		/// <summary>
		/// When true, a failed GetText returns the lookup key instead of throwing
		/// KeyNotFoundException.
		/// </summary>
		private readonly bool _maskErrors;
		/// <summary>
		/// Set by LoadJsonFromResource before it calls LoadJsonFromText, which reads it to decide
		/// whether English fallback entries are merged.
		/// </summary>
		private bool _fromDownloads;
		/// <summary>
		/// Remembered so AddMissingEntriesFromDownloadedDefaultCulture can find the folder of the
		/// last loaded file.
		/// </summary>
		private string _resourcePath;

		public FileTextProvider(bool maskErrors)
		{
			_maskErrors = maskErrors;
			CurrentLanguage = CultureInfo.CurrentUICulture;
		}

		public CultureInfo CurrentLanguage { get; set; }

		/// <summary>
		/// Lookups use typeKey + "." + name, so a stored key matches only if the JSON already
		/// spells it with that prefix, e.g. "CalendarService.EventTitleTemplate"; namespaceKey is
		/// ignored.
		/// </summary>
		public string GetText(string namespaceKey, string typeKey, string name)
		{
			var lookupKey = MakeLookupKey(typeKey, name);
			if (_entries.TryGetValue(lookupKey, out var text))
				return text;

			if (_maskErrors)
				return lookupKey;

			throw new KeyNotFoundException("Could not find text lookup for " + lookupKey);
		}

		public virtual string GetText(string namespaceKey, string typeKey, string name, params object[] formatArgs)
		{
			var formatText = GetText(namespaceKey, typeKey, name);

			// Empty text and calls without arguments skip string.Format, so text with literal
			// braces and no arguments comes back unchanged; "Due {0}" with "Blood" becomes "Due
			// Blood".
			if (string.IsNullOrEmpty(formatText))
				return formatText;

			if (formatArgs.Length == 0)
				return formatText;

			return string.Format(formatText, formatArgs);
		}

		public bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name)
		{
			var lookupKey = MakeLookupKey(typeKey, name);
			if (_entries.TryGetValue(lookupKey, out textValue))
				return true;

			// On a miss the out value is the lookup key, not null, and the formatting overload
			// passes it back unformatted.
			textValue = lookupKey;
			return false;
		}

		public virtual bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name, params object[] formatArgs)
		{
			if (!TryGetText(out textValue, namespaceKey, typeKey, name))
				return false;
			if (string.IsNullOrEmpty(textValue))
				return true;
			if (formatArgs.Length == 0)
				return true;
			textValue = string.Format(textValue, formatArgs);
			return true;
		}

		public void LoadJsonFromResource(string namespaceKey, string typeKey, string resourcePath)
		{
			_resourcePath = resourcePath;
			string filepath = Path.Join(FileSystem.AppDataDirectory, resourcePath);
			// A downloaded copy at AppDataDirectory/resourcePath wins over the embedded resource;
			// an existing but empty file throws rather than falling back to the embedded one.
			if(File.Exists(filepath))
			{
				string json = GetTextFromFile(filepath);
				if (string.IsNullOrEmpty(json))
				{
					throw new FileNotFoundException("Unable to find resource file " + resourcePath);
				}
				// Must be set before LoadJsonFromText, which reads it.
				_fromDownloads = true;
				LoadJsonFromText(namespaceKey, typeKey, json);
				return;
			}
			else
			{
				var exceptionMessage = "Unable to find resource file " + resourcePath;

				string json = GetTextFromEmbeddedResource("Ralvolix.Core", resourcePath);
				if (string.IsNullOrEmpty(json))
				{
					throw new FileNotFoundException(exceptionMessage);
				}
				_fromDownloads = false;
				LoadJsonFromText(namespaceKey, typeKey, json);
				return;
			}			
		}

		public virtual void LoadJsonFromText(string namespaceKey, string typeKey, string rawJson)
		{
			// Same keys overwrite earlier values, and the fallback merges below only add absent
			// keys, so the requested culture's text wins over English.
			var translationList = JsonConvert.DeserializeObject<Dictionary<string, string>>(rawJson);
			foreach (var item in translationList)
			{
				AddOrReplace(typeKey, item.Key, item.Value);
			}
			if (_fromDownloads)
			{
				// Compares the full name, so a current language of "en-US" still merges English
				// fallbacks. The downloaded en file goes first, so the embedded one only supplies
				// keys neither file had.
				if(CurrentLanguage.Name != "en")
				{
					AddMissingEntriesFromDownloadedDefaultCulture(typeKey);
					AddMissingEntiresFromEmbeddedDefaultCulture(typeKey);
				}
				
			}
		}

		public void AddOrReplaceMissingEntries(string typeKey, Dictionary<string, string> secondaryEntires)
		{
			foreach (var item in secondaryEntires)
			{
				// Existing keys are never overwritten, so earlier sources keep priority.
				if (!_entries.ContainsKey(item.Key))
				{
					AddOrReplace(typeKey, item.Key, item.Value);
				}
			}
		}

		public void AddMissingEntriesFromDownloadedDefaultCulture(string typeKey)
		{
			string filepath = Path.Join(FileSystem.AppDataDirectory, _resourcePath);
			string path = Path.GetDirectoryName(filepath);
			string extension = Path.GetExtension(filepath);

			// Swaps the file name for "en" in the same folder, e.g. "Resources.Lang/de.json"
			// becomes AppDataDirectory/Resources.Lang/en.json; nothing is merged if that file is
			// absent.
			filepath = Path.Combine(path, "en" + extension);
			if (File.Exists(filepath))
			{
				string json = GetTextFromFile(filepath);
				var primaryList = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
				AddOrReplaceMissingEntries(typeKey, primaryList);
			}			
		}

		public void AddMissingEntiresFromEmbeddedDefaultCulture(string typeKey)
		{
			// Always reads the embedded English file, whatever culture was loaded.
			string resourcePath = Path.Combine("Resources.Lang", "en.json");
			string json = GetTextFromEmbeddedResource("Ralvolix.Core", resourcePath);
			var primaryList = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
			AddOrReplaceMissingEntries(typeKey, primaryList);
		}

		protected static string MakeLookupKey(string typeKey, string name)
		{
			return typeKey + "." + name;
		}

		protected virtual string GetTextFromEmbeddedResource(string namespaceKey, string resourcePath)
		{
			// Manifest resource names use dots, so "Resources.Lang/en.json" becomes
			// "Ralvolix.Core.Resources.Lang.en.json".
			string filePath = namespaceKey + "." + resourcePath.Replace("/", ".");
			try
			{
				// A missing resource yields null, which LoadJsonFromResource turns into
				// FileNotFoundException; failures while loading the assembly or reading are
				// rethrown wrapped with the resource name.
				var assembly = System.Reflection.Assembly.Load(new System.Reflection.AssemblyName(namespaceKey));
				using (var stream = assembly.GetManifestResourceStream(filePath))
				{
					if (stream == null)
						return null;
					using (var streamReader = new StreamReader(stream))
						return streamReader.ReadToEnd();
				}
			}
			catch (Exception exception)
			{
				throw exception.MvxWrap("Cannot load resource {0}", filePath);
			}
		}

		protected virtual string GetTextFromFile(string resourcePath)
		{
			return File.ReadAllText(resourcePath);
		}

		protected void AddOrReplace(string typeKey, string name, string value)
		{
			// typeKey is unused here; the name alone is the key, so identical names from different
			// loads replace one another.
			_entries[name] = value;
		}
	}
}
