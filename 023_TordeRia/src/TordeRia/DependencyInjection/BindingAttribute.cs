using System;

namespace TordeRia.DependencyInjection
{
    public enum BindingBehavior
    {
        Transient,
        Singleton
    }

    /// <summary>
    /// Flags: scopes may be combined with bitwise OR, and All is every scope set (0x7F = 0x01
    /// through 0x40 together).
    /// </summary>
    [Flags]
    public enum BindingScopes
    {
        WebInterviewing = 0x01,
        TaskExecutor = 0x02,
        CapiClient = 0x04,
        Manager = 0x08,
        SaaSAdmin = 0x10,
        ManagerApi = 0x20,
        DomainCreator = 0x40,
        All = 0x7F
    }
}
