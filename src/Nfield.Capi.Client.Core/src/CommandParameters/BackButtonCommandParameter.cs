/*
 * Holds the current URL and inherits the empty base ToString.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class BackButtonCommandParameter : CommandParameterBase
    {
        public string CurrentUrl { get; set; }
    }
}
