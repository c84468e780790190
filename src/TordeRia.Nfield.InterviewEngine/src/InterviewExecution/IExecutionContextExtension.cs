/*
 * A context extension built on IExtension<IExecutionContext> that reports the Type it is
 * registered under.
 */
using System;
using System.ServiceModel;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IExecutionContextExtension : IExtension<IExecutionContext>
    {
        Type RegistrationType { get; }
    }
}
