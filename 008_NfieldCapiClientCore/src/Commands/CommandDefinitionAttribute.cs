/*
 * Attaches a command name to a class, stored as given and readable through Name.
 */
using System;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// AllowMultiple defaults to false, so a class can carry at most one command name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandDefinitionAttribute : Attribute
    {
        public CommandDefinitionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
