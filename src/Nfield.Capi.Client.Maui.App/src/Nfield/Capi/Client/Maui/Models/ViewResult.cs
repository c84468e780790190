/*
 * Immutable outcome of a view action: a result type and a message, both checked at construction.
 */
using TordeRia;

namespace Nfield.Capi.Client.Maui.Models;

public class ViewResult
{
    public string Message { get; }

    public ViewResultType ResultType { get; }

    public ViewResult(ViewResultType type, string message)
    {
        Ensure.ArgumentNotNull(type, nameof(type));
        Ensure.ArgumentNotNullOrEmptyString(message, nameof(message));
        ResultType = type;
        Message = message;
    }
}
