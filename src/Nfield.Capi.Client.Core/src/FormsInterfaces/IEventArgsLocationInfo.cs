/*
 * Event args contract that carries one ILocationInfo.
 */
namespace Nfield.Capi.Client.Core.FormsInterfaces
{
    public interface IEventArgsLocationInfo
    {
        ILocationInfo Location { get; }
    }
}
