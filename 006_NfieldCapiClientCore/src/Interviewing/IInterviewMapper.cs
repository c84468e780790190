/*
 * Declares four overloads that convert between interview-engine types and data-contract types,
 * each chosen by argument type. Results, styles and error messages go from engine to contract,
 * while interview data goes from contract to engine.
 */
using System.Collections.Generic;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.Interviewing.Contracts.Data;

namespace Nfield.Capi.Client.Core.Interviewing
{
	internal interface IInterviewMapper
	{
		TordeRia.Nfield.Interviewing.Contracts.Data.InterviewResult Map(TordeRia.Nfield.InterviewEngine.InterviewResult source);
		TordeRia.Nfield.InterviewEngine.InterviewData Map(TordeRia.Nfield.Interviewing.Contracts.Data.InterviewData source);
		IEnumerable<TordeRia.Nfield.Interviewing.Contracts.Data.Style> Map(IEnumerable<TordeRia.Nfield.InterviewEngine.QuickCode.Style> source);
		IEnumerable<TordeRia.Nfield.Interviewing.Contracts.Data.ErrorMessage> Map(IEnumerable<TordeRia.Nfield.InterviewEngine.ErrorMessage> source);
	}
}
