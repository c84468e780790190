/*
 * Converts between the interview engine's types and the contract data types, which the using
 * aliases name without a namespace. Results, styles and error lists go from engine to contract;
 * interview data goes from contract to engine.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System.Collections.Generic;

    using InterviewData = TordeRia.Nfield.Interviewing.Contracts.Data.InterviewData;
    using InterviewResult = TordeRia.Nfield.Interviewing.Contracts.Data.InterviewResult;
    using Style = TordeRia.Nfield.Interviewing.Contracts.Data.Style;
    using ErrorMessage = TordeRia.Nfield.Interviewing.Contracts.Data.ErrorMessage;

    public interface IInterviewMapper
    {
        InterviewResult Map(TordeRia.Nfield.InterviewEngine.InterviewResult source);

        TordeRia.Nfield.InterviewEngine.InterviewData Map(
            InterviewData source);

        IEnumerable<Style> Map(
            IEnumerable<TordeRia.Nfield.InterviewEngine.QuickCode.Style> source);

        IEnumerable<ErrorMessage> Map(IEnumerable<TordeRia.Nfield.InterviewEngine.ErrorMessage> source);
    }
}
