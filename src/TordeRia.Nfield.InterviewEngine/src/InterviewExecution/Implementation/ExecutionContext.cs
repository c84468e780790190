/*
 * Holds the per-interview runtime context: survey identity, timing, language direction, template
 * and theme names, and a type-keyed registry of extensions that other code fetches through
 * GetExtension. Most scalar values are not kept on the object but read and written through the
 * ExecutionContextState that the injected IStateProvider returns, so they travel with that state.
 * Interview, Survey, InterviewId, CurrentBlock, EngineMode and RequiredOrientation live only on
 * this instance. Constructor extensions are registered under their own RegistrationType, and
 * assigning Survey adds a variable table built from the questionnaire's variable definitions.
 * Timing values are filled lazily on first read and combined by InterviewDuration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation

{
    [Binding(typeof(IExecutionContext))]
    internal sealed class ExecutionContext : IExecutionContext
    {
        /// <summary>
        /// Builds the variable table from the questionnaire's variable definitions each time Survey
        /// is assigned; its result must also implement IExecutionContextExtension or the Survey
        /// setter's cast throws.
        /// </summary>
        private readonly Func<IEnumerable<IVariableDefinition>, IVariableTable> _variableTableFactory;

        private readonly IExtensionCollection<IExecutionContext> _extensions;
        private readonly Dictionary<Type, object> _extensionsLookup;
        private ISurvey _survey;
        /// <summary>
        /// Fetched from StateProvider on every access rather than cached, so assigning a different
        /// StateProvider switches all state-backed properties at once.
        /// </summary>
        private ExecutionContextState State { get { return this.StateProvider.GetState<ExecutionContextState>(); } }

        /// <summary>
        /// Leaves every field unset, including the extension collection and lookup, so registering
        /// or fetching extensions and reading state-backed properties need the other constructor,
        /// or at least a StateProvider assigned first.
        /// </summary>
        internal ExecutionContext()
        {
        }

        public ExecutionContext(IEnumerable<IExecutionContextExtension> extensions,
            Func<IEnumerable<IVariableDefinition>, IVariableTable> variableTableFactory,
            IStateProvider stateProvider)
        {

            Ensure.ArgumentNotNull(extensions, "extensions");
            Ensure.ArgumentNotNull(variableTableFactory, "variableTableFactory");
            Ensure.ArgumentNotNull(stateProvider, "stateProvider");

            _variableTableFactory = variableTableFactory;
            this.StateProvider = stateProvider;

            _extensions = new Helpers.ExtensionCollection<IExecutionContext>(this);
            _extensionsLookup = new Dictionary<Type, object>();

            RegisterExtensions(extensions);
        }

        private void RegisterExtensions(IEnumerable<IExecutionContextExtension> extensions)
        {
            foreach (var extension in extensions)
            {
                RegisterExtension(extension.RegistrationType, extension);
            }
        }

        public string DomainId { get { return Survey.DomainId; } }
        public string SurveyId { get { return Survey.Id; } }

        public string Etag { get { return Survey.ETag.ToString(CultureInfo.InvariantCulture); } }
        public string QuotaVersion { get { return Survey.QuotaVersion; } }

        public bool IsResuming
        {
            get { return Interview.IsResuming; }
        }

        public IInterview Interview { get; set; }

        public string RespondentKey { get { return State.RespondentKey; } }

        public string InterviewerId { get { return State.InterviewerId; } set { State.InterviewerId = value; } }

        public string InterviewId { get; private set; }

        public ISurvey Survey
        {
            get { return _survey; }
            set
            {
                _survey = value;

                // When assigning a Survey, the variable table needs to be updated accordingly
                var variableTable = (IExecutionContextExtension)_variableTableFactory.Invoke(value.Questionnaire.VariableTable);
                // The table is keyed by its RegistrationType, so assigning another Survey
                // overwrites the lookup entry of the previous table, and GetExtension then returns
                // only the new one.
                this.RegisterExtension(variableTable.RegistrationType, variableTable);
            }
        }

        public SurveyLinkType InterviewType { get { return State.InterviewType; } set { State.InterviewType = value; } }

        public string LastRuntimeId { get { return State.LastRuntimeId; } set { State.LastRuntimeId = value; } }

        public string DiagnosticsId { get { return State.DiagnosticsId; } set { State.DiagnosticsId = value; } }

        public IEnumerable<Style> Styles { get { return State.Styles; } set { State.Styles = value; } }

        public bool IsRightToLeft
        {
            get
            {
                var language = this.GetExtension<IVariableValuesHelper>().CurrentLanguage;
                // Fall back to left-to-right direction when no language has been selected
                if (string.IsNullOrEmpty(language)) return false;

                // Finds the nearest INewBlock above the current position's block and asks it for
                // the selected language; the result is right-to-left only when that language block
                // exists and is flagged so, otherwise false.
                var position = this.GetExtension<IPosition>();
                var newBlock = position.Current.Block.FindTypedParent<INewBlock>();
                var languageBlock = newBlock.FindLanguage(language);
                return languageBlock != null && languageBlock.IsRightToLeft;
            }
        }

        public SystemResponseCode InterviewEndReason
        {
            get { return (SystemResponseCode)State.InterviewEndReason; }
            set { State.InterviewEndReason = (int)value; }
        }

        public string TemplateName
        {
            get { return State.TemplateName; }
            set { State.TemplateName = value; }
        }

        public string ThemeName
        {
            get { return State.ThemeName; }
            set { State.ThemeName = value; }
        }

        /// <summary>
        /// Prefixes the domain id and upper-cases the template with invariant rules: domain d1 and
        /// template main give d1/MAIN, while a null or empty template gives d1/ with nothing after
        /// the slash.
        /// </summary>
        public string MakeFullTemplateName(string template)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}",
                Survey.DomainId,
                string.IsNullOrEmpty(template) ? string.Empty : template.ToUpperInvariant());
        }

        public int SecondsFromPreviousContacts
        {
            get { return State.SecondsFromPreviousContacts; }
            set { State.SecondsFromPreviousContacts = value; }
        }

        public DateTime? LastResumeTime
        {
            get { return State.LastResumeTime?.Value; }
            set
            {
                // A null assignment is ignored and keeps any earlier resume time, so this setter
                // cannot clear it.
                if(value.HasValue)
                    State.LastResumeTime = new DateTimeHolder { Value = value.Value };
            }
        }

        public DateTime InterviewStartTime
        {
            get
            {
                // The first read with no stored start time, or with the default DateTime, stamps
                // the current UTC time into the state, so later reads return that same value.
                if (State.InterviewStartTime == null || State.InterviewStartTime.Value == default(DateTime))
                    State.InterviewStartTime = new DateTimeHolder {Value = DateTime.UtcNow};

                return State.InterviewStartTime.Value;
            }
            set { State.InterviewStartTime = new DateTimeHolder {Value = value}; }
        }

        public DateTime LastActivity
        {
            get
            {
                if (State.LastActivity == null)
                {
                    var currentTime = DateTime.UtcNow;
                    // Takes whichever is later so LastActivity never begins before the start: a
                    // start of 10:00:05 read at 10:00:00 gives 10:00:05, and a duration of zero
                    // instead of a negative one.
                    var actualTime = this.InterviewStartTime > currentTime ? this.InterviewStartTime : currentTime;
                    State.LastActivity = new DateTimeHolder { Value = actualTime };
                }

                return State.LastActivity.Value;
            }
            set { State.LastActivity = new DateTimeHolder { Value = value }; }
        }

        public int InterviewDuration
        {
            get
            {
                // Measures from the latest resume if one is stored, else from the start, and adds
                // seconds carried over from earlier contacts: start 10:00:00, last activity
                // 10:02:30 and 60 earlier seconds give 150 + 60 = 210; the cast drops any
                // fractional second.
                var lastStartPoint = LastResumeTime ?? InterviewStartTime;

                return (int)((LastActivity - lastStartPoint).TotalSeconds + SecondsFromPreviousContacts);
            }
        }

        public double Stopwatch3
        {
            // Reads go through GenerateNextItem, whereas Stopwatch3Current reads the provider's
            // CurrentValue.
            get { return this.GetExtension<IStopwatch3Provider>().GenerateNextItem(); }
            set { this.GetExtension<IStopwatch3Provider>().SetValue(value); }
            
        }

        public double Stopwatch3Current
        {
            get { return this.GetExtension<IStopwatch3Provider>().CurrentValue; }
        }

        public bool IsStopwatch3(int variableIndex, int arrayIndex)
        {
            // True only for array index 3 of the questionnaire's system stopwatch variable; when
            // Survey or its Questionnaire is null the lifted comparison is false, so variable 7 at
            // index 3 with no survey gives false.
            return arrayIndexCheck3() && variableIndex == Survey?.Questionnaire?.SystemStopwatchVariableIndex;
            
            bool arrayIndexCheck3()
            {
                return arrayIndex == 3;
            }
        }

        public InterviewOrientation RequiredOrientation { get; set; }

        public void RegisterExtension<TExtension>(object extension)
        {
            Ensure.ArgumentNotNull(extension, "extension");

            // Keys by TExtension rather than by the object's own RegistrationType, so one object
            // can be registered under several types.
            this.RegisterExtension(typeof(TExtension), extension);
        }

        public TExtension GetExtension<TExtension>()
        {
            // A missing registration leaves the value null, so for interface types the result is
            // null rather than an exception.
            _extensionsLookup.TryGetValue(typeof(TExtension), out var extension);
            return (TExtension)extension;
        }

        public void RemoveExtension<TExtension>(object oldExtension)
        {
            Ensure.ArgumentNotNull(oldExtension, "oldExtension");

            var extension = oldExtension as IExtension<IExecutionContext>;
            if (extension == null)
            {
                throw new InvalidOperationException(string.Format("Class {0} is not an extension", oldExtension.GetType()));
            }

            // The lookup entry for TExtension is removed whatever object it holds, while the
            // collection removes oldExtension itself.
            _extensionsLookup.Remove(typeof(TExtension));
            Extensions.Remove(extension);
        }

        private void RegisterExtension(Type registrationType, object extension)
        {
            var extendableExtension = extension as IExecutionContextExtension;
            if (extendableExtension == null)
            {
                throw new InvalidOperationException(string.Format("Class {0} is not an extension", extension.GetType()));
            }

            // Both stores are written together so they hold the same objects; the indexer
            // assignment overwrites an earlier entry for the same type instead of throwing.
            Extensions.Add(extendableExtension);
            _extensionsLookup[registrationType] = extension;
        }

        public void ClearExtensions()
        {
            _extensionsLookup.Clear();
            Extensions.Clear();
        }

        public void SetInterviewId(string interviewId)
        {
            InterviewId = interviewId;
        }

        public void SetRespondentKey(string respondentKey)
        {
            State.RespondentKey = respondentKey;
        }

        public IStateProvider StateProvider { get; set; }

        public TordeRia.Nfield.InterviewEngine.Interfaces.CurrentPageType CurrentPageType { get => State.CurrentPageType; set => State.CurrentPageType = value; }

        public IBlock CurrentBlock { get; set; }

        public EngineMode EngineMode { get; set; }

        public IExtensionCollection<IExecutionContext> Extensions
        {
            get { return _extensions; }
        }
    }
}
