
namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Shows the PDF document at the given path.
    /// </summary>
    public interface IDisplayPdfDocumentFunction : IFunction<string, bool>
    {
    }
}
