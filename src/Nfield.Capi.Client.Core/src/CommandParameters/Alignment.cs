/*
 * Three alignment positions; Center is listed first, so it is the default.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public enum Alignment
    {
        Center,
        Start,
        End
    }
}
