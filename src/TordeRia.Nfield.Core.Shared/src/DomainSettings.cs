/*
 * Bit flags for domain options, combinable with bitwise OR; None is zero.
 */
namespace TordeRia.Nfield
{
    using System;

    [Flags]
    public enum DomainSettings
    {
        None = 0,
        RequireCapi = 1,
    }
}
