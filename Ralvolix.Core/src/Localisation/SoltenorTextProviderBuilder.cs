/*
 * Chooses which translation JSON to load for the current UI culture and passes its relative path
 * to the MvvmCross text loader. Downloaded files in the app data folder are scanned first,
 * matching the full culture name and then the two-letter language. Otherwise a fixed list of
 * bundled cultures is checked, with English as the last resort. Load failures are logged instead
 * of thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Plugin;
using MvvmCross.Plugin.JsonLocalization;

using Xamarin.Essentials;

namespace Ralvolix.Core.Localisation
{
	public class SoltenorTextProviderBuilder : MvxTextProviderBuilder
	{
		public SoltenorTextProviderBuilder(string generalNamespaceKey, string rootFolderForResources)
			: base(generalNamespaceKey, rootFolderForResources)
		{

		}

		public SoltenorTextProviderBuilder(string generalNamespaceKey, string rootFolderForResources, MvxJsonDictionaryTextProvider provider)
			: base(generalNamespaceKey, rootFolderForResources, provider)
		{

		}

		public SoltenorTextProviderBuilder(string generalNamespaceKey, string rootFolderForResources, IMvxJsonDictionaryTextLoader textLoader, IMvxTextProvider textProvider)
			: base(generalNamespaceKey, rootFolderForResources, textLoader, textProvider)
		{

		}

		/// <summary>
		/// Keys are lower-case culture names matched against the UI culture; each maps to itself.
		/// </summary>
		protected override IDictionary<string, string> ResourceFiles
		{
			get
			{
				return new Dictionary<string, string>
				{
					{ "en", "en" },
					{ "es", "es" },
					{ "zh-tw", "zh-tw" },
					{ "sv", "sv" },
					{ "pt-br", "pt-br" },
					{ "pt", "pt" },
					{ "pl", "pl" },
					{ "no", "no" },
					{ "nl", "nl" },
					{ "it", "it" },
					{ "hu", "hu" },
					{ "hr", "hr" },
					{ "he", "he" },
					{ "fr", "fr" },
					{ "el", "el" },
					{ "de", "de" },
					{ "da", "da" },
					{ "cs", "cs" },
					{ "ca", "ca" }
				};
			}
		}

		public override void LoadResources(string directoryName)
		{
			var culture = CultureInfo.CurrentUICulture;
			string filepath = Path.Join(FileSystem.AppDataDirectory, "Resources.Lang");
			// When the folder had to be created there are no downloads yet, so the scan is skipped
			// and the bundled list decides.
			if (!Directory.Exists(filepath))
			{
				Directory.CreateDirectory(filepath);

			}
			else
			{
				// Lists the resource root under app data, which need not be the folder just
				// checked.
				var files = Directory.GetFiles(Path.Join(FileSystem.AppDataDirectory, _rootFolderForResources));


				foreach (var file in files)
				{
					var fileName = Path.GetFileName(file);
					// Contains is a case-sensitive substring test on the file name, so "de-DE"
					// needs a name holding "de-DE"; the second pass accepts any name containing
					// the two-letter code such as "de".
					if (fileName.Contains(culture.Name))
					{
						// perfect match
						LoadFromResourcePath(directoryName, culture.Name);
						return;
					}
				}

				foreach (var file in files)
				{
					var fileName = Path.GetFileName(file);
					if (fileName.Contains(culture.TwoLetterISOLanguageName))
					{
						LoadFromResourcePath(directoryName, culture.TwoLetterISOLanguageName);
						return;
					}
				}
			}

			// Example: "zh-TW" lower-cases to "zh-tw" and loads directly; "fr-CA" is absent, so
			// "fr" is used; "ja-JP" finds neither and falls back to "en".
			if (ResourceFiles.ContainsKey(culture.Name.ToLowerInvariant()))
			{
				LoadFromResourcePath(directoryName, culture.Name.ToLowerInvariant());
			}
			else if (ResourceFiles.ContainsKey(culture.TwoLetterISOLanguageName))
			{
				LoadFromResourcePath(directoryName, culture.TwoLetterISOLanguageName);
			}
			else
			{
				LoadFromResourcePath(directoryName, "en");
			}
		}

		/// <summary>
		/// The first argument is ignored; the result is relative, like "Resources.Lang/de.json",
		/// and the loader decides between downloaded and embedded copies.
		/// </summary>
		protected override string GetResourceFilePath(string androidOverideLang, string whichFile)
		{
			return $"{_rootFolderForResources}/{whichFile}.json";
		}

		private void LoadFromResourcePath(string androidOverideLang, string currentCulture)
		{
			try
			{
				var filePath = GetResourceFilePath(androidOverideLang, currentCulture);

				_textLoader.LoadJsonFromResource(_generalNamespaceKey, currentCulture, filePath);
			}
			catch (Exception ex)
			{
				// The exception is logged as critical and swallowed, leaving the text table
				// without these entries.
				var logger = Mvx.IoCProvider.Resolve<Microsoft.Extensions.Logging.ILogger<SoltenorTextProviderBuilder>>();
				logger.LogCritical(ex, "Failed to Load Translations From Resources");
			}
		}
	}
}
