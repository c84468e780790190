/*
 * Maps between engine and contract types: results and style and error lists go to contracts,
 * interview data goes to the engine.
 */
using System.Collections.Generic;
using TordeRia.Nfield.Interviewing.Contracts.Data;
using ErrorMessage = TordeRia.Nfield.InterviewEngine.ErrorMessage;
using Style = TordeRia.Nfield.InterviewEngine.QuickCode.Style;

namespace Nfield.Capi.Client.Core.Interviewing
{
    public interface IInterviewMapper
    {
        InterviewResult Map( TordeRia.Nfield.InterviewEngine.InterviewResult source );
        TordeRia.Nfield.InterviewEngine.InterviewData Map(InterviewData source);
        IEnumerable<TordeRia.Nfield.Interviewing.Contracts.Data.Style> Map( IEnumerable<Style> source );
        IEnumerable<TordeRia.Nfield.Interviewing.Contracts.Data.ErrorMessage> Map( IEnumerable<ErrorMessage> source );
    }
}
