/*
 * A cmdlet states its parameter type and runs with an untyped parameters object.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public interface ICmdlet
    {
        System.Type ParametersType { get; }
        void Execute( object parameters );
    }
}
