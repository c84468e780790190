/*
 * Carries one method name for a state-change command.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class ChangeStateCommandParameter : CommandParameterBase
    {
        public string MethodName { get; set; }
    }
}
