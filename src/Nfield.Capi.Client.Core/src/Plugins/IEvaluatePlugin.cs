/*
 * Executes a script supplied as a single string.
 */
namespace Nfield.Capi.Client.Core.Plugins
{
    public interface IEvaluatePlugin
    {
        void ExecuteScript(string script);
    }
}
