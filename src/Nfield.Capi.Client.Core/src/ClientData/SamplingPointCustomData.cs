/*
 * One named custom data entry of a sampling point, both text.
 */
namespace Nfield.Capi.Client.Core.ClientData
{
    public class SamplingPointCustomData
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
