/*
 * Root of the command parameter types; its ToString returns an empty string unless a subclass
 * overrides it.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public abstract class CommandParameterBase
    {
        public override string ToString()
        {
            return "";
        }
    }
}
