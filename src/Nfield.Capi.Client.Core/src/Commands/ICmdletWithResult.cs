/*
 * A synchronous command that returns a value; T is covariant because it is only returned.
 */
using System;

namespace Nfield.Capi.Client.Core.Commands
{
    public interface ICmdletWithResult<out T>
    {
        Type ParametersType { get; }
        T Execute(object parameters);
    }
}
