/*
 * Supplies a request executor that makes no network call. GetRequestAsync always hands back a
 * description whose Url and Payload are empty strings. ExecuteRequestAsync always returns an
 * already completed task carrying ErrorCode 0 and empty Content, whatever request it is given.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.InterviewEngine.Interfaces;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(IRequestExecutor), Behavior = BindingBehavior.Transient)]
    internal class RequestExecutor : IRequestExecutor
    {
        public Task<ResponseData> ExecuteRequestAsync(IRequestDescription requestDescription, CancellationToken cancellationToken)
        {
            // The task is already complete when returned, so awaiting it never yields and the
            // cancellation token is never observed.
            return Task.FromResult(new ResponseData { ErrorCode = 0, Content = string.Empty });
        }

        public Task<IRequestDescription> GetRequestAsync(IInterviewContext interviewContext, string requestName,
            Func<string, string> variableValueCallback, CancellationToken cancellationToken)
        {
            return Task.FromResult((IRequestDescription)new DummyRequestDesription());
        }

        /// <summary>
        /// Both properties return string.Empty on every read, and the description carries no state
        /// of its own.
        /// </summary>
        private class DummyRequestDesription : IRequestDescription
        {
            public string Url => string.Empty;

            public string Payload => string.Empty;
        }
    }
}
