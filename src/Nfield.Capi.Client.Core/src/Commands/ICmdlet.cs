/*
 * A synchronous command that takes an untyped parameter object described by ParametersType.
 */
using System;

namespace Nfield.Capi.Client.Core.Commands
{
    public interface ICmdlet
    {
        Type ParametersType { get; }
        void Execute(object parameters);
    }
}
