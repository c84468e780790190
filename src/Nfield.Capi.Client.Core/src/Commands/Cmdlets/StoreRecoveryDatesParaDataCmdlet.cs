/*
 * Appends one recovery record to the current interview's "InterviewRecovery" paradata. It reads
 * the stored JSON list, adds an entry pairing the last temp-data write time with the current time,
 * and stores the whole list back. The survey and interview ids come from the current interview
 * repository rather than from parameters, so that repository must already point at the interview
 * being recovered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Json;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("StoreRecoveryDatesParaData")]
    internal sealed class StoreRecoveryDatesParaDataCmdlet : CmdletBase
    {
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly IInterviewWriter _interviewWriter;
        private readonly ISurveyParaDataRepository _paraDataRepository;
        private readonly IJsonConverter _jsonConverter;

        public StoreRecoveryDatesParaDataCmdlet(
            ICurrentInterviewRepository currentInterviewRepository,
            IInterviewWriter interviewWriter,
            ISurveyParaDataRepository paraDataRepository,
            IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(currentInterviewRepository, nameof(currentInterviewRepository));
            Ensure.ArgumentNotNull(interviewWriter, nameof(interviewWriter));
            Ensure.ArgumentNotNull(paraDataRepository, nameof(paraDataRepository));
            Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));

            _currentInterviewRepository = currentInterviewRepository;
            _interviewWriter = interviewWriter;
            _paraDataRepository = paraDataRepository;
            _jsonConverter = jsonConverter;
        }

        protected override void Execute()
        {
            // SingleOrDefault throws if more than one "InterviewRecovery" entry exists, so the
            // store must hold at most one such entry per interview.
            var paraData = _paraDataRepository
                .GetParaData(_currentInterviewRepository.SurveyId, _currentInterviewRepository.InterviewId)
                .SingleOrDefault(p => p.ParaDataType == "InterviewRecovery");

            // A missing entry or a null value starts an empty list; otherwise the stored JSON is
            // parsed back so earlier recoveries are kept, e.g. two stored entries become three
            // after this run.
            var existingData = paraData?.Value == null
                ? new List<InterviewRecoveryData>()
                : _jsonConverter.DeserializeObject<List<InterviewRecoveryData>>(paraData.Value.ToString());

            // Both times use the round-trip "o" format in invariant culture, so they parse back to
            // the exact UTC instant whatever the device locale.
            var data = new InterviewRecoveryData
            {
                InterviewWriteTime = _interviewWriter.InterviewTempDataLastWriteTimeUtc.ToUniversalTime()
                    .ToString("o", CultureInfo.InvariantCulture),
                InterviewRecoveryTime = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)
            };
            existingData.Add(data);

            _paraDataRepository.StoreParaData(
                _currentInterviewRepository.SurveyId,
                _currentInterviewRepository.InterviewId,
                "InterviewRecovery",
                _jsonConverter.SerializeObject(existingData));
        }

        public class InterviewRecoveryData
        {
            public string InterviewWriteTime;

            public string InterviewRecoveryTime;
        }
    }
}
