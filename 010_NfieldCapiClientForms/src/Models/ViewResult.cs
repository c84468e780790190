/*
 * Pairs a result type with a message for the view; the message must be non-empty, and both values
 * are fixed once the object is built.
 */
using TordeRia;
using Xamarin.Forms;
namespace Nfield.Capi.Client.Forms.Models
{
    public class ViewResult
    {
        public ViewResult(ViewResultType type, string message)
        {
            Ensure.ArgumentNotNull(type, nameof(type));
            Ensure.ArgumentNotNullOrEmptyString(message, nameof(message));

            ResultType = type;
            Message = message;
        }

        public string Message { get; }

        public ViewResultType ResultType { get; }
    }
}
