using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Nfield.DataMap.EngineDataMap
{
    /// <summary>
    /// Helpers the data map export uses on engine variables and their texts.
    /// </summary>
    public static class DataMapExtensions
    {
        private static readonly Regex MultipleSpaces = new Regex(@"\s+", RegexOptions.Compiled);
        private static readonly Regex PropertyPair = new Regex("\\s*([^:,]+?)\\s*:\\s*(\"(?<v>[^\"]*)\"|(?<v>[^,]*))\\s*(,|$)", RegexOptions.Compiled);

        /// <summary>Line feeds and runs of white space become one space; the result is trimmed.</summary>
        public static string RemoveLineFeedsAndMultipleSpaces(this string text)
        {
            return text == null ? null : MultipleSpaces.Replace(text, " ").Trim();
        }

        public static string SafeSubstring(this string text, int startIndex, int length)
        {
            if (text == null || startIndex >= text.Length)
                return string.Empty;
            return text.Substring(startIndex, Math.Min(length, text.Length - startIndex));
        }

        public static string EscapedString(this string text, EscapeType escapeType)
        {
            if (text == null)
                return string.Empty;
            return escapeType == EscapeType.DoubleQuotes ? text.Replace("\"", "\"\"") : text;
        }

        /// <summary>Stores a text in the pool once and gives back the pooled text.</summary>
        public static string GetOrAddText(this IDictionary<string, string> textPool, string text)
        {
            if (textPool == null || text == null)
                return text;
            if (!textPool.TryGetValue(text, out var pooled))
            {
                textPool[text] = pooled = text;
            }
            return pooled;
        }

        /// <summary>
        /// Splits properties written as key:"value" pairs separated by commas (as the engine's
        /// properties block gives them); values go through the text pool.
        /// </summary>
        public static KeyValuePair<string, string>[] ConvertPropertiesToKeyValuePairCollection(this string properties, IDictionary<string, string> textPool)
        {
            if (string.IsNullOrWhiteSpace(properties))
                return new KeyValuePair<string, string>[0];

            return PropertyPair.Matches(properties)
                .Cast<Match>()
                .Where(m => m.Groups[1].Value.Length > 0)
                .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, textPool.GetOrAddText(m.Groups["v"].Value)))
                .ToArray();
        }

        /// <summary>Splits "key=value;key=value" options.</summary>
        public static IEnumerable<UIOption> UIOptionsFromString(this string options, EngineVariable variable)
        {
            if (string.IsNullOrWhiteSpace(options))
                return Enumerable.Empty<UIOption>();
            return options.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(UIOption.Parse).ToList();
        }

        /// <summary>The texts of a scale's points, from options "addedinfo1" up to "addedinfo15", in order.</summary>
        public static string[] GetScaleCodeTextFromUIOptions(this IEnumerable<UIOption> options, EngineVariable variable)
        {
            var texts = new List<string>();
            for (var i = 1; i <= 15; i++)
            {
                var option = options.FirstOrDefault(o => o.Key == UIOption.AddedInfoKey + i.ToString(CultureInfo.InvariantCulture));
                if (option == null)
                    break;
                texts.Add(option.Value ?? string.Empty);
            }
            return texts.ToArray();
        }

        public static DataMapQuestionAnswer MapToDataMapAnswer(this EngineVariableCode code)
        {
            return new DataMapQuestionAnswer
            {
                Code = code.Code.ToString(CultureInfo.InvariantCulture),
                Value = code.CodeText,
                AllowsOpenAnswer = ((long)code.Options & OpenCodeOption) != 0,
                Properties = code.Properties.ConvertPropertiesToKeyValuePairCollection(null),
                Id = code.Id
            };
        }

        /// <summary>The engine's option bit of a category that takes an open answer.</summary>
        private const long OpenCodeOption = 64;
    }
}
