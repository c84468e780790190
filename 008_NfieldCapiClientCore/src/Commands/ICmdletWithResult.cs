/*
 * Like ICmdlet, but Execute returns a value of type T.
 */
using System;

namespace Nfield.Capi.Client.Core.Commands
{
    public interface ICmdletWithResult<T>
    {
        Type ParametersType { get; }
        T Execute(object parameters);
    }
}
