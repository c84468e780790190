/*
 * Three media kinds with explicit values 0 to 2, which do not change if the members are reordered.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public enum MediaType
    {
        Photo = 0,

        Audio = 1,

        Video = 2
    }
}
