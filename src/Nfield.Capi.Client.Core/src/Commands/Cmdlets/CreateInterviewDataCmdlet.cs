/*
 * Turns an interview result into a JSON object and strips fields according to three flags.
 * IsModified is always dropped. Null properties are omitted by the serializer. IncludeAllData
 * keeps every data section. Without it, open-ended and resume data are dropped, while
 * closed-answer data and paradata survive only if their own flag is set.
 */
using System.Collections.Generic;
using TordeRia;
using TordeRia.Nfield.Models;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("CreateInterviewData")]
	internal sealed class CreateInterviewDataCmdlet : CmdletWithResultBase<Newtonsoft.Json.Linq.JObject, Nfield.Capi.Client.Core.CmdletParameters.CreateInterviewDataCmdletParameters>
	{

		protected override Newtonsoft.Json.Linq.JObject Execute(Nfield.Capi.Client.Core.CmdletParameters.CreateInterviewDataCmdletParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			var result = parameters.InterviewResult;

			bool includeAllData = parameters.IncludeAllData;
			bool includeParaData = parameters.IncludeParaData;
			bool includeClosedAnswerData = parameters.IncludeClosedAnswerData;

			// NullValueHandling.Ignore leaves null-valued properties out of the object, so a later
			// Remove on such a name simply finds nothing.
			var serializer = new Newtonsoft.Json.JsonSerializer() { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore };

			var serializedResult = Newtonsoft.Json.Linq.JObject.FromObject(result, serializer);
			// Dropped in every case, whatever the flags.
			serializedResult.Remove("IsModified");

			// Example: IncludeAllData false, IncludeClosedAnswerData true, IncludeParaData false.
			// Open-ended, resume and paradata fields go. ClosedAnswerData and its signature stay.
			if (!includeAllData)
			{
				serializedResult.Remove("OpenEndedAnswerData");
				serializedResult.Remove("OpenEndedAnswerDataSignature");
				serializedResult.Remove("ResumeData");
				serializedResult.Remove("ResumeDataSignature");
			}

			// Each data field is removed together with its signature, so neither is sent without
			// the other.
			if (!includeAllData && !includeClosedAnswerData)
			{
				serializedResult.Remove("ClosedAnswerData");
				serializedResult.Remove("ClosedAnswerDataSignature");
			}

			// IncludeAllData alone is enough to keep paradata, whatever IncludeParaData says.
			if (!includeAllData && !includeParaData)
			{
				serializedResult.Remove("ParaData");
				serializedResult.Remove("ParaDataSignature");
			}
			
			return serializedResult;
		}
	}
}
