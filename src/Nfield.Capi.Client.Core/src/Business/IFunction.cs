/*
 * Generic contracts for synchronous functions that take zero, one or two parameters and return a
 * value.
 */
namespace Nfield.Capi.Client.Core.Business
{
    public interface IFunction<out TR>
    {
        TR Execute();
    }

    public interface IFunction<in TP, out TR>
    {
        TR Execute(TP parameter);
    }

    public interface IFunction<in TP, in TP2, out TR>
    {
        TR Execute(TP parameter, TP2 parameter2);
    }
}
