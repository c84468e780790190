/*
 * Asynchronous counterparts of IFunction with zero, one or two parameters; TR stays invariant
 * because Task<TR> cannot be covariant.
 */
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Business
{
    public interface IFunctionAsync<TR>
    {
        Task<TR> ExecuteAsync();
    }

    public interface IFunctionAsync<in TP, TR>
    {
        Task<TR> ExecuteAsync(TP parameter);
    }

    public interface IFunctionAsync<in TP, in TP2, TR>
    {
        Task<TR> ExecuteAsync(TP parameter, TP2 parameter2);
    }
}
