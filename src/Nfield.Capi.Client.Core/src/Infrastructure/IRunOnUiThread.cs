/*
 * Runs an action on the UI thread.
 */
using System;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    public interface IRunOnUiThread
    {
        void RunOnUiThread( Action action );
    }
}
