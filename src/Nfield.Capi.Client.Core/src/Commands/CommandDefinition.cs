/*
 * Plain record that pairs a command name and its async flag with the class that implements it.
 */
using System;

namespace Nfield.Capi.Client.Core.Commands
{
    public class CommandDefinition
    {
        public string Name { get; set; }

        public bool IsAsync { get; set; }

        public Type Type { get; set; }
    }
}
