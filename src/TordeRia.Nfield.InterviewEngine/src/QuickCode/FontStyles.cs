/*
 * Combinable font style flags; Bold|Underline, for example, is 5.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    [Flags]
    public enum FontStyles
    {
        None = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8
    }
}
