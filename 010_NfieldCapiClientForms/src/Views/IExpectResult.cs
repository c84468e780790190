/*
 * Implemented by views that handle a ViewResult asynchronously.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Nfield.Capi.Client.Forms.Models;

namespace Nfield.Capi.Client.Forms.Views
{
    public interface IExpectResult
    {
        Task ProcessResultAsync(ViewResult viewResult);
    }
}
