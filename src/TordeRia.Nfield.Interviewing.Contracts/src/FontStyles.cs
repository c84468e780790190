/*
 * Combinable font style flags; for example, Bold | Italic gives 3, and None is 0.
 */
using System;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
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
