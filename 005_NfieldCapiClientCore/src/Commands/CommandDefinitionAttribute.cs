using System;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Marks a command class for the scan in CommandProcessor; isAsync must match whether the class
    /// derives from CommandBaseAsync or CommandBase.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandDefinitionAttribute : Attribute
    {
        public string Name { get; private set; }

        public bool IsAsync { get; private set; }

        public CommandDefinitionAttribute(string name, bool isAsync)
        {
            Name = name;
            IsAsync = isAsync;
        }
    }
}
