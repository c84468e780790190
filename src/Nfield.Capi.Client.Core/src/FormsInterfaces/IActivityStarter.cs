/*
 * Starts a platform activity of a given Type, passing extras by key and an int request code.
 */
using Nfield.Capi.Client.Core.Commands;

namespace Nfield.Capi.Client.Core.FormsInterfaces
{
    using System;
    using System.Collections.Generic;

    public interface IActivityStarter
    {
        void StartActivity(Type type, IDictionary<string, object> extras, int requestCode);
    }
}
