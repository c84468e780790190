/*
 * Carries one method name, which ToString returns as is, including null.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class ChangeStateCommandParameter : CommandParameterBase
    {
        public string MethodName { get; set; }

        public override string ToString()
        {
            return MethodName;
        }
    }
}
