
namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Shows the image at the given path.
    /// </summary>
    public interface IDisplayImageFunction : IFunction<string, bool>
    {
    }
}
