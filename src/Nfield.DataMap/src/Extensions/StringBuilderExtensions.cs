using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Nfield.DataMap.EngineDataMap;

namespace Nfield.DataMap.Extensions
{
#pragma warning disable 1591
    /// <summary>
    /// Extension methods for StringBuilder.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Trims line breaks, spaces and tabs from the end of the string builder.
        /// </summary>
        /// <param name="text">The text.</param>
        public static void TrimRight(this StringBuilder text)
        {
            // Removes trailing whitespace in place; an all-blank builder becomes empty.
            while (text.Length > 0 && Char.IsWhiteSpace(text[text.Length - 1]))
            {
                text.Length--;
            }
        }

        /// <summary>
        /// Trim line breaks, spaces and tabs from the current text in the string builder left.
        /// </summary>
        /// <param name="text">The text.</param>
        public static void TrimLeft(this StringBuilder text)
        {
            int index = 0;
            while (index < text.Length)
            {
                if (!Char.IsWhiteSpace(text[index]))
                {
                    break;
                }
                index++;
            }

            // Removes all leading whitespace in one call rather than one character at a time.
            text.Remove(0, index);
        }

        /// <summary>
        /// Append escaped text to string builder.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="text">The text.</param>
        /// <param name="et">The escape type.</param>
        /// <returns>Returns the string builder</returns>
        public static StringBuilder AppendEscaped(this StringBuilder builder, string text, EscapeType et)
        {
            return builder.Append(text.EscapedString(et));
        }

        /// <summary>
        /// Starts a comment line. Useful when building up a string across a number of lines. This makes sure
        /// that a new line ends as a comment line.
        /// </summary>
        /// <param name="builder">The builder to use.</param>
        public static void NewCommentLine(this StringBuilder builder)
        {
            // An empty builder starts with "COM "; otherwise a backslash continues the line and
            // the next line starts with a space.
            if (builder.Length == 0)
                builder.Append("COM ");
            else
                builder.Append("\\\r\n ");
        }
    }


}
