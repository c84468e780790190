/*
 * Font style flags with power-of-two values, so Bold | Italic is 3.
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
