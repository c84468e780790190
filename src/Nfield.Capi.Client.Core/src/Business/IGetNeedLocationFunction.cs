
namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Tells whether the interview needs a location.
    /// </summary>
    public interface IGetNeedLocationFunction : IFunction<string, bool>
    {
    }
}
