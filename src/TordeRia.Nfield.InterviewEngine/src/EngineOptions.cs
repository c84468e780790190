using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Configuration and external services passed to Engine.Initialize, which stores a shallow copy
    /// of them.
    /// </summary>
    public class EngineOptions : IEngineOptions
    {
        public ISoundRecorder SoundRecorder { get; set; }

        public IStopwatch Stopwatch { get; set; }

        public IStopwatchFactory StopwatchFactory { get; set; }

        public ILogger Logger { get; set; }

        public IQuotaOvershootCalculator QuotaOvershootCalculator { get; set; }

        public IPerformanceMeter PerformanceMeter { get; set; }

        public IInterviewingMetrics InterviewingMetrics { get; set; }

        public IOrientationProvider OrientationProvider { get; set; }

        public IInterviewStateStorageStrategy InterviewStateStorageStrategy { get; set; }

        public ILfqListAccessor LfqListAccessor { get; set; }

        public IRequestExecutor RequestExecutor { get; set; }

        public IExternalDataAccessor ExternalDataAccessor { get; set; }

        public EngineStateHandling EngineStateHandling { get; set; }

        /// <summary>
        /// Restoring interviews is a costly task due to the fact the the whole interview needs to be
        /// regenerated (and parts of finals needs to be regenerated according to the actual Quex code in use).
        /// Therefore restores of completed interviews can be disabled during the restore.
        /// </summary>
        public bool RestoringCompletedInterviews { get; set; }

        public EngineMode EngineMode { get; set; }

        /// <summary>
        /// Deprecated property that is not used anymore
        /// </summary>
        public string AzureStorageCdnUrl { get; set; }

        public QuestionnaireMode QuestionnaireMode { get; set; }

        /// <summary>
        /// MemberwiseClone copies only the references to the services, not the services themselves.
        /// </summary>
        internal EngineOptions Clone()
        {
            return (EngineOptions)MemberwiseClone();
        }
    }
}
