/*
 * Empty command parameter type that carries no data beyond its base class.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class VoidCommandParameter : CommandParameterBase
    {
    }
}
