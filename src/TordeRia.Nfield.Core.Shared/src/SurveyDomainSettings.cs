/*
 * Flags enum; RequireCapi and RequireCawi combine bitwise, giving 3 for both.
 */
using System;

namespace TordeRia.Nfield
{
    [Flags]
    public enum SurveyDomainSettings
    {
        None = 0,
        RequireCapi = 1,
        RequireCawi = 2
    }
}
