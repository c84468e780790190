/*
 * Looks up a translated string by key, trying each configured fallback language's translation file
 * in order and then the language-neutral file, and returns the first hit. Nothing is cached: every
 * call opens and parses each file it tries, through the static content repository.
 */
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.Providers;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using System.IO;
using System.Linq;

namespace Nfield.Capi.Client.Core.Localization
{
	[Binding(typeof(ILocalizer), Behavior = BindingBehavior.Singleton)]
    public class Localizer : ILocalizer
    {
        private readonly IStringResourceProvider _stringResourceProvider;
        private readonly IStaticAppContentRepository _staticAppContentRepository;

        public Localizer(IStringResourceProvider stringResourceProvider, IStaticAppContentRepository staticAppContentRepository)
        {
            Ensure.ArgumentNotNull(stringResourceProvider, "stringResourceProvider");
            Ensure.ArgumentNotNull(staticAppContentRepository, "staticAppContentRepository");

            _stringResourceProvider = stringResourceProvider;
            _staticAppContentRepository = staticAppContentRepository;
        }

        public string GetLocalizedString(string keyValue)
        {
            var langFallback = _stringResourceProvider.LanguageFallback;
            // LanguageFallback is a comma-separated list, so "nl,fr" becomes the suffixes "-nl"
            // and "-fr"; an empty or null value yields no language-specific files at all.
            var languageCodes = string.IsNullOrEmpty(langFallback)
                ? Enumerable.Empty<string>()
                : langFallback.Split(',').Select(x => $"-{x}");
            // The appended empty suffix adds the neutral file last, so "nl,fr" tries
            // translations-nl.json, then translations-fr.json, then translations.json.
            foreach (var langCode in languageCodes.Concat(new[] { string.Empty }).Select(x => $"Translations/translations{x}.json"))
            {
                using (var reader = new StreamReader(_staticAppContentRepository.GetFile(langCode)))
                {
                    var str = JsonLocalizer.GetJsonText(JToken.Parse(reader.ReadToEnd()), keyValue);
                    if (str != null)
                        return str;
                }
            }
            // No file held the key, so the key is returned wrapped in hashes, e.g. "#Save#", which
            // keeps a missing translation visible on screen.
            return $"#{keyValue}#";
        }
    }
}
