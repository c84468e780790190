/*
 * Discards the temporary data of an interview in progress by passing its survey, interview,
 * sampling point and address ids to the cmdlet invoker. Execute rejects a null context, logs the
 * whole context serialized as JSON at debug level, and hands off to a private helper. That helper
 * turns any exception into a logged error and a false result.
 */
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Model;
using TordeRia;
using TordeRia.DependencyInjection;
using Newtonsoft.Json;
using Serilog;
using System;

namespace Nfield.Capi.Client.Core.Business
{
    [Binding(typeof(IDiscardOngoingInterviewDataFunction), Behavior = BindingBehavior.Singleton)]
    public class DiscardOngoingInterviewDataFunction : IDiscardOngoingInterviewDataFunction
    {
        private readonly ILogger _logger;
        private readonly ICmdletInvoker _cmdletInvoker;

        public DiscardOngoingInterviewDataFunction(ILogger logger, ICmdletInvoker cmdletInvoker)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");

            _logger = logger.ForContext(GetType());
            _cmdletInvoker = cmdletInvoker;
        }

        public bool Execute(InterviewTempData interviewContext)
        {
            Ensure.ArgumentNotNull(interviewContext, "interviewContext");
            // Json.NET serializes the whole context for this entry, so every value it exposes
            // appears in the debug log.
            _logger.Debug("ExecutingAsync DiscardOngoingInterviewDataAction params: " + JsonConvert.SerializeObject(interviewContext));
            return DeleteCurrentInterviewerTempData(interviewContext);
        }

        private bool DeleteCurrentInterviewerTempData(InterviewTempData interviewStartContext)
        {
            try
            {
                // Argument order is survey, interview, sampling point, address; true only means
                // this call returned without throwing.
                _cmdletInvoker.DeleteOnGoingInterviewData(interviewStartContext .SurveyId, interviewStartContext.InterviewId, interviewStartContext.SamplingPointId, interviewStartContext.AddressId);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "DiscardOngoingInterviewDataAction exception.");
                return false;
            }
        }
    }
}
