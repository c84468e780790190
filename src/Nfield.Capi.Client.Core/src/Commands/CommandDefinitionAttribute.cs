using System;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Marks a command class for the scan in CommandProcessor; runAsync must match whether the class
    /// derives from CommandBaseAsync or CommandBase.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandDefinitionAttribute : Attribute
    {
        public string Name { get; private set; }

        public bool IsAsync { get; private set; }

        public bool AllowRunDuringSynchronization { get; private set; }

        public CommandDefinitionAttribute(string name, bool runAsync = false, bool allowRunDuringSynchronization = false)
        {
            Name = name;
            IsAsync = runAsync;
            AllowRunDuringSynchronization = allowRunDuringSynchronization;
        }
    }
}
