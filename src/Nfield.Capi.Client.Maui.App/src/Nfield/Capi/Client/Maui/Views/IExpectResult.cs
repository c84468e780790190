/*
 * Lets a view accept a ViewResult, the type that IMainNavigationPage.PopAsync takes.
 */
using Nfield.Capi.Client.Maui.Models;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Maui.Views;

public interface IExpectResult
{
    Task ProcessResultAsync(ViewResult viewResult);
}
