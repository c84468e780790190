/*
 * Carries the current page address, as a string, for a back-button command parameter.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    using System.Diagnostics.CodeAnalysis;

    public class BackButtonCommandParameter : CommandParameterBase
    {
        [SuppressMessage(
            "Microsoft.Design",
            "CA1056:UriPropertiesShouldNotBeStrings")]
        public string CurrentUrl { get; set; }
    }
}
