/*
 * Contract for executing a script given as a string, returning nothing.
 */
namespace Nfield.Capi.Client.Core.Plugins
{
    public interface IEvaluatePlugin
    {
        void ExecuteScript(string script);
    }
}
