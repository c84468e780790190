/*
 * Declares two asynchronous, cancellable steps. The first describes a named request for an
 * interview, using a callback to get variable values. The second executes that description to get
 * ResponseData.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.Interfaces
{
    public interface IRequestExecutor
    {
        Task<IRequestDescription> GetRequestAsync(IInterviewContext interviewContext,
            String requestName,
            Func<string, string> variableValueCallback,
            CancellationToken cancellationToken);

        Task<ResponseData> ExecuteRequestAsync(IRequestDescription requestDescription, 
            CancellationToken cancellationToken);
    }
}
