/*
 * Base for command parameters, whose ToString yields empty text unless overridden.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public abstract class CommandParameterBase
    {
        public override string ToString()
        {
            return string.Empty;
        }
    }
}
