/*
 * Writes the basic per-interview para data as a series of separate lines, each under its own type
 * name. Sampling point and address lines depend on the features of the survey's type. The
 * interviewer, end reason, end time, time zone, locale, test flag, ETag, device id and survey
 * version lines are always written. Address details are fetched through the cmdlet invoker.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    using System;
    using System.Globalization;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;

    using Newtonsoft.Json.Linq;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.Extensions;
    using Nfield.Capi.Client.Core.Repositories;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield;
    using TordeRia.Nfield.Models;

    [Binding(typeof(IParaDataWriter), AllowMultipleBindings = true)]
    internal sealed class SimpleParaDataWriter : ParaDataWriterBase
    {
        private readonly ISurveysRepository _surveysRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IApplicationSettings _applicationSettings;
        private readonly ICmdletInvoker _cmdletInvoker;

        public SimpleParaDataWriter(
            ISurveyParaDataRepository paraDataRepository,
            ISurveysRepository surveysRepository,
            IInterviewResultsRepository interviewResultsRepository,
            IApplicationSettings applicationSettings,
            ICmdletInvoker cmdletInvoker)
            : base(paraDataRepository)
        {
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(applicationSettings, "applicationSettings");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");

            this._surveysRepository = surveysRepository;
            this._interviewResultsRepository = interviewResultsRepository;
            this._applicationSettings = applicationSettings;
            this._cmdletInvoker = cmdletInvoker;
        }

        public override void WriteParaData(string surveyId, string interviewId)
        {
            Survey survey = this._surveysRepository.FindSurvey(surveyId);
            InterviewResult result = this._interviewResultsRepository.FindResultByInterviewId(interviewId);

            // The two feature checks are independent, so a survey type with both features gets
            // both sampling point and address lines.
            if (survey.SurveyType().HasFeatures(SurveyFeatures.SamplingPoints))
            {
                this.WriteParaDataLine(surveyId, interviewId, "SamplingPointId", result.SamplingPointId);
            }

            if (survey.SurveyType().HasFeatures(SurveyFeatures.Addresses))
            {
                // AddressId is written even when blank; the extra 'Address' details are requested
                // only for a non-blank address id, passing the result's own sampling point and
                // survey ids.
                this.WriteParaDataLine(surveyId, interviewId, "AddressId", result.AddressId);
                if (!string.IsNullOrWhiteSpace(result.AddressId))
                {
                    var addressParaData = this._cmdletInvoker.GetAddressParaData(result.AddressId, result.SamplingPointId, result.SurveyId);
                    this.WriteParaDataLine(surveyId, interviewId, "Address", addressParaData);
                }
            }

            this.WriteParaDataLine(surveyId, interviewId, "InterviewerId", survey.InterviewerId);
            this.WriteParaDataLine(surveyId, interviewId, "EndReason", result.Reason);
            // The end time is the moment this line is written, taken as UTC now in round-trip 'o'
            // format with invariant culture, not a time stored on the result.
            this.WriteParaDataLine(surveyId, interviewId, "InterviewEndTime", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            // Time zone and locale come from the device's current settings at write time, not from
            // the interview.
            this.WriteParaDataLine(surveyId, interviewId, "TimeZone", TimeZone.CurrentTimeZone.StandardName);
            this.WriteParaDataLine(surveyId, interviewId, "LocaleId", CultureInfo.CurrentCulture.Name);
            this.WriteParaDataLine(surveyId, interviewId, "TestInterview", result.IsTest);
            this.WriteParaDataLine(surveyId, interviewId, "SurveyETag", result.SurveyETag);
            this.WriteParaDataLine(surveyId, interviewId, "DeviceId", this._applicationSettings.DeviceId);
            // SurveyVersion wraps the ETag in a fixed format: an ETag of abc is written as
            // 'ETag(abc)'.
            this.WriteParaDataLine(surveyId, interviewId, "SurveyVersion", FormattableString.Invariant($"ETag({result.SurveyETag})"));
        }
    }
}
