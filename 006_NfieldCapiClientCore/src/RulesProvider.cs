/*
 * Resolves the rule values for a template from a rule file with one rule per line. It falls back
 * to the default template's file when the named template has none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.TemplateHelpers;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core
{
    [Binding(typeof(IRulesProvider))]
    internal class RulesProvider : IRulesProvider
    {
        private readonly IPathProvider _pathProvider;
        private const string DefaultTemplateIndication = "DefaultTemplate";

        public RulesProvider(IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            _pathProvider = pathProvider;
        }

        /// <summary>
        /// If a named template has no rule file, the method recurses once with the default
        /// indication. If the default file is also missing, only the hard-coded values remain.
        /// </summary>
        public IEnumerable<string> GetRuleValues(string domainId, string templateName)
        {
            var ruleFileName = templateName == DefaultTemplateIndication ? _pathProvider.DefaultTemplateRuleFile : _pathProvider.TemplateRuleFilePath(domainId, templateName);

            if (!File.Exists(ruleFileName) && templateName != DefaultTemplateIndication)
            {
                return GetRuleValues(domainId, DefaultTemplateIndication);
            }

            return ApplyHardCodedRules(File.Exists(ruleFileName) ? ReadRules(ruleFileName) : Enumerable.Empty<string>());
        }

        /// <summary>
        /// The iterator is lazy: the file is opened when enumeration starts and closed when
        /// enumeration ends or the enumerator is disposed.
        /// </summary>
        private static IEnumerable<string> ReadRules(string ruleFileName)
        {
            using (var file = File.OpenText(ruleFileName))
            {
                while (!file.EndOfStream)
                {
                    yield return file.ReadLine();
                }
            }
        }

        private static IEnumerable<string> ApplyHardCodedRules(IEnumerable<string> rulesFromRuleFile)
        {
            // Adds "Capi" and an empty string to the file rules and removes duplicates. A file
            // with the lines "A", "Capi" and "" therefore yields "Capi", "A" and "" once each.
            return new[] { "Capi" }.Concat(rulesFromRuleFile).Concat(new[] { String.Empty }).Distinct();
        }
    }
}
