/*
 * Renders HTML template files from the assets for the lightweight web server. It reads the file
 * and substitutes @name placeholders from a JSON model. It then inlines each @Html.Partial call by
 * rendering it recursively with its own optional JSON model. Finally it resolves @if/else blocks
 * against page variables. The steps run in that order, so placeholders are filled before partial
 * arguments are parsed, and each partial is fully rendered before the outer @if pass.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    [Binding(typeof(IPartialRenderer), Behavior = BindingBehavior.Singleton)]
    internal class PartialRenderer : IPartialRenderer
    {
        private const string PartialSyntax = @"@Html.Partial\(""(?<file>[^\s|^\""]+)""\s*,?\s*(""(?<json>[^;]+)"")?\);";
        private const string IfSyntax = @"@if\s*\(\s*(?<varname>[\w]+)\s*\)\s*{(?<ifcode>[^{]*)}(\s*else\s*{(?<elsecode>[^{]*)})?";
        private const string PartialVariableSyntax = @"@{0}";
        private const string FileGroupName = "file";
        private const string JsonGroupName = "json";
        private const string VarName = "varname";
        private const string IfCode = "ifcode";
        private const string ElseCode = "elsecode";

        private readonly IEnvironmentFuncs _environmentFuncs;

        public PartialRenderer(IEnvironmentFuncs environmentFuncs)
        {
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");

            _environmentFuncs = environmentFuncs;
        }

        /// <summary>
        /// Partials are rendered by recursive calls that keep the original requestUrl, so relative
        /// partial paths at every depth resolve against the page request, not against the including
        /// file.
        /// </summary>
        public string Render(Uri requestUrl, string filePath, JToken model = null)
        {
            var fileContent = string.Empty;

            using (var streamReader = new StreamReader(_environmentFuncs.GetAssetsFile(filePath)))
            {
                fileContent = streamReader.ReadToEnd();
            }

            var renderedHtml = RenderWithModel(fileContent, model);

            var partialMatches = Regex.Matches(renderedHtml, PartialSyntax);

            foreach (Match match in partialMatches)
            {
                var resolvedFilePath = ResolveUrl(match.Groups[FileGroupName].Value, requestUrl);
                var partialModel = GetPartialModel(match);
                renderedHtml = renderedHtml.ReplaceOrdinal(match.Value,
                    Render(requestUrl, resolvedFilePath.LocalPath.Substring(1), partialModel));
            }

            var ifMatches = Regex.Matches(renderedHtml, IfSyntax);

            foreach (Match match in ifMatches)
            {
                var condition = match.Groups[VarName];
                var test = HtmlPageVariables.GetValue(condition.Value);
                // Without an else branch the ElseCode group does not match and its Value is empty,
                // so a false condition removes the whole block.
                var result = test ? match.Groups[IfCode].Value : match.Groups[ElseCode].Value;
                renderedHtml = renderedHtml.ReplaceOrdinal(match.Value, result);
            }

            return renderedHtml;
        }

        private static string RenderWithModel(string fileContent, JToken model)
        {
            if (model == null)
            {
                return fileContent;
            }

            // Object models map property names to values and array models are read as key/value
            // entries. Any other token type, such as a plain string, leaves the content unchanged.
            switch (model.Type)
            {
                case JTokenType.Object:
                    return RenderFrom(fileContent, (JObject)model);
                case JTokenType.Array:
                    return RenderFrom(fileContent, model);
                default:
                    return fileContent;
            }
        }

        private static string RenderFrom(string fileContent, JObject model)
        {
            var properties = model.Properties();

            foreach (var property in properties)
            {
                fileContent = fileContent.ReplaceOrdinal(
                    FormatAsVariable(property.Name), (string) property.Value);
            }

            return fileContent;
        }

        private static string RenderFrom(string fileContent, JToken model)
        {
            foreach (var node in model)
            {
                fileContent = fileContent.ReplaceOrdinal(
                    FormatAsVariable((string) node["key"]), (string) node["value"]);
            }

            return fileContent;
        }

        private static string FormatAsVariable(string variableName)
            => string.Format(CultureInfo.InvariantCulture, PartialVariableSyntax, variableName);

        private static JToken GetPartialModel(Match match)
        {
            JToken token = null;
            var json = match.Groups[JsonGroupName];

            // Without a JSON argument the partial gets a null model, and its file is returned
            // without placeholder substitution.
            if (json.Success)
            {
                token = JToken.Parse(json.Value);
            }

            return token;
        }

        /// <summary>
        /// A path containing "~/" is made absolute on the local loopback base. Any other path is
        /// resolved relative to the request URL.
        /// </summary>
        private static Uri ResolveUrl(string relativeUrl, Uri requestUri) => relativeUrl.ContainsSubstring("~/")
            ? new Uri(relativeUrl.ReplaceOrdinal("~", "http://127.0.0.1:8080"))
            : new Uri(requestUri, relativeUrl);
    }
}
