/*
 * Contract exposing which kind of server account an implementation belongs to.
 */
namespace TordeRia.Nfield
{
    public interface IServerType
    {
        ServerAccountType Type { get; }
    }
}
