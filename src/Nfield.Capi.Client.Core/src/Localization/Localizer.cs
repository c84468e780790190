/*
 * Looks up a translated text by key in JSON asset files, going from the most specific culture file
 * to the most general. Language and country come from the environment info, and asset access comes
 * from the environment functions. The files are read and parsed again on each call, because
 * nothing is cached.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Nfield.Capi.Client.Core.Localization
{
    [Binding(typeof(ILocalizer), Behavior = BindingBehavior.Singleton)]
    public class Localizer : ILocalizer
    {
        private readonly IEnvironmentInfo _environmentInfo;
        private readonly IEnvironmentFuncs _environmentFuncs;
        private readonly ILogger _log;

        public Localizer(IEnvironmentInfo environmentInfo, IEnvironmentFuncs environmentFuncs, ILogger logger)
        {
            Ensure.ArgumentNotNull(environmentInfo, "environmentInfo");
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
            Ensure.ArgumentNotNull(logger, "logger");

            _environmentInfo = environmentInfo;
            _environmentFuncs = environmentFuncs;
            _log = logger;
        }
        
        /// <summary>
        /// If no file holds the key, the result is the key wrapped in '#'. For example, "Title"
        /// becomes "#Title#".
        /// </summary>
        public string GetLocalizedString(string keyValue)
        {
            const string translationFileFormat = "Translations/translations-{0}-{1}.json";
            const string translationFileWithLanguageFormat = "Translations/translations-{0}.json";
            const string standardTranslationFile = "Translations/translations.json";

            var translationFilenames = new List<string>();

            // Only the country is lowercased. For example, language "nl" with country "BE" gives
            // "Translations/translations-nl-be.json".
            string languageWithCountry = string.Format(CultureInfo.InvariantCulture, translationFileFormat, _environmentInfo.CurrentLanguage, _environmentInfo.CurrentCountry.ToLower(CultureInfo.InvariantCulture));
            string languageWithoutCountry = string.Format(CultureInfo.InvariantCulture, translationFileWithLanguageFormat, _environmentInfo.CurrentLanguage);

            if (_environmentFuncs.ExistsAssetFile(languageWithCountry))
            {
                translationFilenames.Add(languageWithCountry);
            }

            if (_environmentFuncs.ExistsAssetFile(languageWithoutCountry))
            {
                translationFilenames.Add(languageWithoutCountry);
            }

            // The standard file is always added last, without an existence check, so it is the
            // final fallback and a missing copy ends in the FileNotFoundException handler.
            translationFilenames.Add(standardTranslationFile);

            foreach (var filename in translationFilenames)
            {
                try
                {
                    using (var reader = new StreamReader(_environmentFuncs.GetAssetsFile(filename)))
                    {
                        // A null result means this file lacks the key, so the loop moves on to the
                        // next, less specific file.
                        var jsonText = JsonLocalizer.GetJsonText(JToken.Parse(reader.ReadToEnd()), keyValue);
                        if (jsonText != null)
                        {
                            return jsonText;
                        }
                    }
                }
                catch (FileNotFoundException e)
                {
                    _log.Information("Failed getting asset '{0}' with error '{1}'", filename, e.Message);
                }   
            }

            return "#" + keyValue + "#";
        }
    }
}
