/*
 * Declares one yes-or-no check made on an exception.
 */
namespace Nfield.Capi.Client.Maui.Core.Logging.Sinks
{
    using System;

    public interface IExceptionFilter
    {
        bool LogToAppCenter(Exception exception);
    }
}
