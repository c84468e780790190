/*
 * Produces HTML from a file in the static app content repository, using simple text templating.
 * Render first replaces "@name" placeholders with values from an optional JSON model. It then
 * expands each @Html.Partial("path", "json") directive by calling itself on the resolved path with
 * the parsed JSON as the partial's model. Last, it replaces each @if (var) {…} else {…} block with
 * one branch, chosen by HtmlPageVariables. Because a partial is fully rendered before it is
 * spliced in, nested partials and their @if blocks are handled at every depth.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;

    using TordeRia;
    using TordeRia.DependencyInjection;

    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;

    using Nfield.Capi.Client.Core.Repositories;
    using Serilog;

    [Binding(typeof(IPartialRenderer), Behavior = BindingBehavior.Transient)]
    internal class PartialRenderer : IPartialRenderer
    {
        /// <summary>
        /// The file group takes any run of characters other than whitespace, '|', '^' and '"'. The
        /// optional json group follows a comma, sits inside quotes, may not contain ';', and the
        /// directive must end with ");".
        /// </summary>
        private const string PartialSyntax =
            @"@Html.Partial\(""(?<file>[^\s|^\""]+)""\s*,?\s*(""(?<json>[^;]+)"")?\);";
        /// <summary>
        /// The branch bodies may not contain '{', so a block with nested braces does not match and
        /// stays in the output unchanged. The else part is optional.
        /// </summary>
        private const string IfSyntax =
            @"@if\s*\(\s*(?<varname>[\w]+)\s*\)\s*{(?<ifcode>[^{]*)}(\s*else\s*{(?<elsecode>[^{]*)})?";
        private const string PartialVariableSyntax = @"@{0}";
        private const string FileGroupName = @"file";
        private const string JsonGroupName = @"json";
        private const string VarName = @"varname";
        private const string IfCode = "ifcode";
        private const string ElseCode = "elsecode";
        private readonly IStaticAppContentRepository _staticAppContentRepository;

        public PartialRenderer(IStaticAppContentRepository staticAppContentRepository)
        {
            Ensure.ArgumentNotNull(staticAppContentRepository, "staticAppContentRepository");

            this._staticAppContentRepository = staticAppContentRepository;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Int32.ToString")]
        public string Render(Uri requestUrl, string filePath, JToken model = null)
        {
            // Model substitution runs on the raw file before partials are expanded, so "@name"
            // placeholders inside a directive's JSON text take their values from the parent model.
            var fileContent = RenderWithModel(this._staticAppContentRepository.GetFileContents(filePath), model);
            // The matches are collected from the content as it is before the loop starts. Replace
            // swaps every identical occurrence of a directive at once.
            foreach (Match match in Regex.Matches(fileContent, PartialSyntax))
            {
                var capturedUri = ResolveUrl(match.Groups[FileGroupName].Value, requestUrl);
                var capturedModel = GetPartialModel(match);
                fileContent = fileContent.Replace(
                    match.Value, 
                    this.Render(requestUrl, capturedUri.LocalPath.Substring(1), capturedModel));
            }

            // Runs after partial expansion, so @if blocks brought in by partials are resolved here
            // as well.
            foreach (Match match in Regex.Matches(fileContent, IfSyntax))
            {
                // When the else part is absent its group value is an empty string, so a false
                // condition removes the whole block.
                var result = HtmlPageVariables.GetValue(match.Groups[VarName].Value)
                                 ? match.Groups[IfCode].Value
                                 : match.Groups[ElseCode].Value;
                fileContent = fileContent.Replace(match.Value, result);
            }

            return fileContent;
        }

        private static string RenderWithModel(string fileContent, JToken model)
        {
            if (model == null)
            {
                return fileContent;
            }

            switch (model.Type)
            {
                case JTokenType.Array:
                    return RenderFrom(fileContent, (JArray)model);
                case JTokenType.Object:
                    return RenderFrom(fileContent, (JObject)model);
                // Primitive and other token types leave the content unchanged.
                default:
                    return fileContent;
            }
        }

        private static string RenderFrom(string fileContent, IEnumerable<JToken> model)
        {
            foreach (var keyValuePair in model)
            {
                var key = (string)keyValuePair["key"];
                var value = (string)keyValuePair["value"];

                fileContent = fileContent.Replace(FormatAsVariable(key), value);
            }

            return fileContent;
        }

        private static string RenderFrom(string fileContent, JObject model)
        {
            foreach (var jproperty in model.Properties())
            {
                fileContent = fileContent.Replace(FormatAsVariable(jproperty.Name), (string)jproperty.Value);
            }

            return fileContent;
        }

        private static string FormatAsVariable(string variableName)
        {
            return string.Format(CultureInfo.InvariantCulture, PartialVariableSyntax, variableName);
        }

        /// <summary>
        /// Returns null when the directive has no JSON part, so the partial is rendered without
        /// placeholder substitution. Invalid JSON makes JToken.Parse throw, which aborts the whole
        /// render.
        /// </summary>
        private static JToken GetPartialModel(Match match)
        {
            JToken capturedModel = null;
            var jsonCapture = match.Groups[JsonGroupName];

            if (jsonCapture.Success)
            {
                capturedModel = JToken.Parse(jsonCapture.Value);
            }

            return capturedModel;
        }

        private static Uri ResolveUrl(string relativeUrl, Uri requestUri)
        {
            if (!relativeUrl.Contains("~/"))
            {
                return new Uri(requestUri, relativeUrl);
            }

            // Every '~' in the string is replaced, and the path becomes rooted at the loopback
            // address on port 8080; only its LocalPath is used afterwards.
            return new Uri(relativeUrl.Replace(@"~", @"http://127.0.0.1:8080"));
        }
    }
}
