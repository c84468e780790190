namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;

    /// <summary>
    /// Attribute to associate a cmdlet type with a cmdlet name
    /// </summary>
    /// <remarks>
    /// The resolving of cmdlets is based on their names, so should be unique and not
    /// dependent on type namespaces or names.
    /// Note that this naming convention is used because the actual Type id not available
    /// on NLightCommand-based commands.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CmdletDefinitionAttribute : Attribute
    {
        /// <summary>
        /// The name is not validated here. Uniqueness across cmdlets is required for resolution,
        /// but nothing in this attribute enforces it.
        /// </summary>
        public CmdletDefinitionAttribute(string cmdlet)
        {
            this.Cmdlet = cmdlet;
        }

        public string Cmdlet { get; private set; }
    }
}
