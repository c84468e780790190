/*
 * Defines a fixed catalogue of survey settings as public static instances, each carrying a name,
 * API visibility and writability flags, client and after-start flags, an optional default and an
 * optional validator. Property setters are private, so only initializers in this class fill them.
 * All gathers the catalogue by reflection over the public static fields. Equality, hashing,
 * ToString and the implicit string conversion all go through Name, so a setting can stand in for
 * its name string. Nested validators check a candidate string value for a setting.
 */
namespace TordeRia.Nfield
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// A property left out of an initializer keeps its default, so definitions that omit
    /// SendToCapiClient or IsEditableWhenSurveyStarted have them false, and those that omit
    /// DefaultValue or Validator have null there.
    /// </summary>
    public class SurveySettingDefinition
    {
        /// <summary>
        /// These two names are used twice: as the Name of the QuotaTargetTypeWorkPackages and
        /// QuotaTargetTypeJointQuota definitions, and as the only values QuotaTargetTypeValidator
        /// accepts. QuotaTargetType also takes the first as its default. Because they are private,
        /// they are not among the fields that All reflects over.
        /// </summary>
        private const string QuotaTargetTypeWorkPackagesName = "WorkPackages";
        private const string QuotaTargetTypeJointTargetsName = "JointTargets";

        /// <summary>
        /// Cache for All, filled on first read. It holds the deferred LINQ query rather than a
        /// list. The field array is therefore fetched once, but each enumeration of All reads the
        /// field values again through reflection.
        /// </summary>
        private static IEnumerable<SurveySettingDefinition> _all;

        /// <summary>
        /// Whether the app skips a survey's quota page and starts interviews straight away.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition HideQuotaPage = new SurveySettingDefinition { Name = "HideQuotaPage", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new BooleanValidator() };

        /// <summary>
        /// The SuppressMessage attributes silence CA2104 on these read-only fields. The referenced
        /// objects cannot be altered through their properties from outside, because every property
        /// setter is private.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition AllowOnlyKnownRespondents = new SurveySettingDefinition { Name = "AllowOnlyKnownRespondents", VisibleThroughPublicApi = true, WritableThroughPublicApi = true, Validator = new BooleanValidator() };
        /// <summary>
        /// The field name and the stored Name can differ: this field's Name is
        /// MaximumContactAttempts. Every comparison and string conversion uses Name, never the
        /// field name.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyMaximumContactAttempts = new SurveySettingDefinition { Name = "MaximumContactAttempts", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new IntegerValidator() };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyDefinitiveAppointmentExtraContactAttempts = new SurveySettingDefinition { Name = "DefinitiveAppointmentExtraContactAttempts", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new IntegerValidator() };
        /// <summary>
        /// Name comparisons are ordinal and case-sensitive, so this setting matches only the string
        /// QuotaOverShoot, and Equals("QuotaOvershoot") returns false.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyQuotaOvershoot = new SurveySettingDefinition { Name = "QuotaOverShoot", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new IntegerValidator() };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyAppointmentWeight = new SurveySettingDefinition { Name = "AppointmentWeight", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new IntegerValidator() };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyDefinitiveAppointmentWeight = new SurveySettingDefinition { Name = "DefinitiveAppointmentWeight", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new IntegerValidator() };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyIndicatedSampleOrder = new SurveySettingDefinition { Name = "IndicatedSampleOrder", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new IntegerValidator() };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyIdaTimeout = new SurveySettingDefinition { Name = "IdaTimeout", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new IntegerValidator() };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyAppointmentPre = new SurveySettingDefinition { Name = "AppointmentPre", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new IntegerValidator() };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyAppointmentAfter = new SurveySettingDefinition { Name = "AppointmentAfter", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new IntegerValidator() };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyCheckIntervalMinutesAppointments = new SurveySettingDefinition { Name = "CheckIntervalMinutesAppointments", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new IntegerValidator() };
        /// <summary>
        /// No Validator is set here or on the reminder-level and mail settings below, so Validator
        /// is null for them, and so is DefaultValue.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveySampleTable = new SurveySettingDefinition { Name = "SampleTable", VisibleThroughPublicApi = false, WritableThroughPublicApi = false };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition ReminderLevelSetting = new SurveySettingDefinition { Name = "ReminderLevel", VisibleThroughPublicApi = false, WritableThroughPublicApi = false };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition ReminderIntervalSetting = new SurveySettingDefinition { Name = "ReminderInterval", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new IntegerValidator() };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition ReminderMaximumCountSetting = new SurveySettingDefinition { Name = "ReminderMaximumCount", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, Validator = new IntegerValidator() };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition MailInvitationLinkSetting = new SurveySettingDefinition { Name = "MailInvitationLink", VisibleThroughPublicApi = false, WritableThroughPublicApi = false };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition MailServerSetting = new SurveySettingDefinition { Name = "MailServer", VisibleThroughPublicApi = false, WritableThroughPublicApi = false };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition MailFromSetting = new SurveySettingDefinition { Name = "MailFrom", VisibleThroughPublicApi = false, WritableThroughPublicApi = false };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition EmailFromAddressSetting = new SurveySettingDefinition { Name = "EmailFromAddress", VisibleThroughPublicApi = false, WritableThroughPublicApi = false };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition EmailDisplayNameSetting = new SurveySettingDefinition { Name = "EmailDisplayName", VisibleThroughPublicApi = false, WritableThroughPublicApi = false };
        /// <summary>
        /// The default, bool.FalseString, is the text False, which BooleanValidator accepts, so the
        /// default passes its own validator.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyLocationTracking = new SurveySettingDefinition
            {
                Name = "LocationTracking", 
                VisibleThroughPublicApi = true, 
                WritableThroughPublicApi = true, 
                SendToCapiClient = true, 
                IsEditableWhenSurveyStarted = true, 
                DefaultValue = bool.FalseString, 
                Validator = new BooleanValidator()
            };
        /// <summary>
        /// Shares every flag, the default and the validator with LocationTracking; only Name
        /// differs.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyLocationValidation = new SurveySettingDefinition
            {
                Name = "LocationValidation", 
                VisibleThroughPublicApi = true, 
                WritableThroughPublicApi = true, 
                SendToCapiClient = true, 
                IsEditableWhenSurveyStarted = true, 
                DefaultValue = bool.FalseString, 
                Validator = new BooleanValidator()
            };
        /// <summary>
        /// This setting and the three after it carry the same flags, default and BooleanValidator
        /// as the two location settings above; only Name differs.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyAutomaticSynchronization = new SurveySettingDefinition { Name = "AutomaticSynchronization", VisibleThroughPublicApi = true, WritableThroughPublicApi = true, SendToCapiClient = true, IsEditableWhenSurveyStarted = true, DefaultValue = bool.FalseString, Validator = new BooleanValidator() };
        /// <summary>
        /// What a partial (automatic) sync uploads besides the results, as the client's upload reads
        /// them: captured media, paradata with the closed answers, and the open answers.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition MediaFilesAutomaticSynchronization = new SurveySettingDefinition { Name = "MediaFilesAutomaticSynchronization", VisibleThroughPublicApi = true, WritableThroughPublicApi = true, SendToCapiClient = true, IsEditableWhenSurveyStarted = true, DefaultValue = bool.FalseString, Validator = new BooleanValidator() };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition ParadataAndClosedAnswersAutomaticSynchronization = new SurveySettingDefinition { Name = "ParadataAndClosedAnswersAutomaticSynchronization", VisibleThroughPublicApi = true, WritableThroughPublicApi = true, SendToCapiClient = true, IsEditableWhenSurveyStarted = true, DefaultValue = bool.FalseString, Validator = new BooleanValidator() };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition OpenAnswersAutomaticSynchronization = new SurveySettingDefinition { Name = "OpenAnswersAutomaticSynchronization", VisibleThroughPublicApi = true, WritableThroughPublicApi = true, SendToCapiClient = true, IsEditableWhenSurveyStarted = true, DefaultValue = bool.FalseString, Validator = new BooleanValidator() };
        /// <summary>
        /// Only the three exact strings in SurveyOrientationValidator pass, and the default
        /// Portrait is one of them. IsEditableWhenSurveyStarted is left false here.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyOrientation = new SurveySettingDefinition { Name = "Orientation", VisibleThroughPublicApi = true, WritableThroughPublicApi = true, SendToCapiClient = true, DefaultValue = "Portrait", Validator = new SurveyOrientationValidator() };
        /// <summary>
        /// Definitions whose Name is a quota target value itself, taken from the shared consts;
        /// they have neither a validator nor a default.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition QuotaTargetTypeWorkPackages = new SurveySettingDefinition { Name = QuotaTargetTypeWorkPackagesName, VisibleThroughPublicApi = false, WritableThroughPublicApi = false };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition QuotaTargetTypeJointQuota = new SurveySettingDefinition { Name = QuotaTargetTypeJointTargetsName, VisibleThroughPublicApi = false, WritableThroughPublicApi = false };
        /// <summary>
        /// Checked by QuotaTargetTypeValidator and defaulting to the WorkPackages const, so the
        /// default passes validation. It stays editable after the survey starts.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition QuotaTargetType = new SurveySettingDefinition { Name = "QuotaTargetType", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, IsEditableWhenSurveyStarted = true, Validator = new QuotaTargetTypeValidator(), DefaultValue = QuotaTargetTypeWorkPackagesName };

        /// <summary>
        /// SurveyTypeValidator accepts only member names of the SurveyType enum; the default Basic
        /// passes because Basic is a member of that enum.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyType = new SurveySettingDefinition { Name = "SurveyType", VisibleThroughPublicApi = false, WritableThroughPublicApi = false, SendToCapiClient = true, DefaultValue = "Basic", Validator = new SurveyTypeValidator() };

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyLocationAccuracy = new SurveySettingDefinition
                { Name = "LocationAccuracy", VisibleThroughPublicApi = true, WritableThroughPublicApi = true, SendToCapiClient = true, IsEditableWhenSurveyStarted = true, DefaultValue = "", Validator = new IntegerValidator() };
        /// <summary>
        /// The default 0 passes IntegerValidator.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyLocationWaitTime = new SurveySettingDefinition
                { Name = "LocationWaitTime", VisibleThroughPublicApi = true, WritableThroughPublicApi = true, SendToCapiClient = true, IsEditableWhenSurveyStarted = true, DefaultValue = "0", Validator = new IntegerValidator() };        
        /// <summary>
        /// Boolean-validated but given no default, so DefaultValue is null.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyRequireKeySetting = new SurveySettingDefinition
            {
                Name = "RequireKey",
                VisibleThroughPublicApi = false,
                WritableThroughPublicApi = false,
                IsEditableWhenSurveyStarted = true,
                Validator = new BooleanValidator()
            };
        /// <summary>
        /// This setting and the language and unavailable-button settings after it have neither a
        /// validator nor a default, so Validator and DefaultValue are null, yet all stay editable
        /// after start.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyDefaultLanguageExternalTesters = new SurveySettingDefinition
        {
            Name = "DefaultLanguageExternalTesters",
            VisibleThroughPublicApi = false,
            WritableThroughPublicApi = false,
            IsEditableWhenSurveyStarted = true,
        };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyDefaultLanguageLiveRespondents = new SurveySettingDefinition
        {
            Name = "DefaultLanguageLiveRespondents",
            VisibleThroughPublicApi = false,
            WritableThroughPublicApi = false,
            IsEditableWhenSurveyStarted = true,
        };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyUnavailableNavigationButtons = new SurveySettingDefinition
        {
            Name = "UnavailableButtons",
            VisibleThroughPublicApi = false,
            WritableThroughPublicApi = false,
            IsEditableWhenSurveyStarted = true,
        };
        /// <summary>
        /// Of the four package ETag settings, only SurveyPackageLiveETag sets SendToCapiClient. All
        /// four stay editable after the survey starts and have no validator.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyPackageETagSetting = new SurveySettingDefinition
        {
            Name = "SurveyPackageETag",
            VisibleThroughPublicApi = false,
            WritableThroughPublicApi = false,
            IsEditableWhenSurveyStarted = true
        };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyPackageLiveETagSetting = new SurveySettingDefinition
        {
            Name = "SurveyPackageLiveETag",
            VisibleThroughPublicApi = false,
            WritableThroughPublicApi = false,
            SendToCapiClient = true,
            IsEditableWhenSurveyStarted = true,
        };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyPackageLiveMinimumETagSetting = new SurveySettingDefinition
        {
            Name = "SurveyPackageLiveMinimumETag",
            VisibleThroughPublicApi = false,
            WritableThroughPublicApi = false,
            IsEditableWhenSurveyStarted = true,
        };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyPackageTestETagSetting = new SurveySettingDefinition
        {
            Name = "SurveyPackageTestETag",
            VisibleThroughPublicApi = false,
            WritableThroughPublicApi = false,
            IsEditableWhenSurveyStarted = true,
        };

        /// <summary>
        /// The only definition that is visible through the public API but not writable through it;
        /// it has no validator or default.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition InterviewDataEncryptionKey = new SurveySettingDefinition
            {
                Name = "EncryptionKey",  
                VisibleThroughPublicApi = true,
                WritableThroughPublicApi = false,
                IsEditableWhenSurveyStarted = true,
            };

        /// <summary>
        /// 15 formatted with the invariant culture gives the text 15 on any machine, and
        /// IntegerValidator accepts it.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition InterviewSessionTimeout = new SurveySettingDefinition
            {
                Name = "InterviewSessionTimeout",  
                VisibleThroughPublicApi = false,
                WritableThroughPublicApi = false,
                DefaultValue = 15.ToString(CultureInfo.InvariantCulture),
                IsEditableWhenSurveyStarted = true,
                SendToCapiClient = false,
                Validator = new IntegerValidator()
            };

        /// <summary>
        /// Public, writable and editable after start, with default False. SendToCapiClient is set
        /// false explicitly, the same value it would have if omitted.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition SurveyForceDelete = new SurveySettingDefinition
            {
                Name = "SurveyForceDelete",
                VisibleThroughPublicApi = true,
                WritableThroughPublicApi = true,
                DefaultValue = bool.FalseString,
                IsEditableWhenSurveyStarted = true,
                SendToCapiClient = false,
                Validator = new BooleanValidator()
            };

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition ComposerQuestionnaireId = new SurveySettingDefinition
            {
                Name = "ComposerQuestionnaireId",
                VisibleThroughPublicApi = false,
                WritableThroughPublicApi = false,
                DefaultValue = string.Empty,
                IsEditableWhenSurveyStarted = true,
                SendToCapiClient = false
            };

        /// <summary>
        /// Unlike the settings just above it, this one is not editable once the survey starts. Its
        /// default False passes BooleanValidator.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition ReportingEnabled = new SurveySettingDefinition
            {
                Name = "ReportingEnabled",
                VisibleThroughPublicApi = false,
                WritableThroughPublicApi = false,
                Validator = new BooleanValidator(),
                DefaultValue = bool.FalseString,
                IsEditableWhenSurveyStarted = false,
                SendToCapiClient = false
            };

        /// <summary>
        /// Like ReportingEnabled, it is fixed once the survey starts, but unlike it, it is marked
        /// SendToCapiClient.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SurveySettingDefinition IsDeleted = new SurveySettingDefinition
            {
                Name = "IsDeleted",
                VisibleThroughPublicApi = false,
                WritableThroughPublicApi = false,
                Validator = new BooleanValidator(),
                DefaultValue = bool.FalseString,
                IsEditableWhenSurveyStarted = false,
                SendToCapiClient = true
            };

        /// <summary>
        /// Every public static field of this class must hold a SurveySettingDefinition. GetFields
        /// returns all of them and each value is cast, so a public static field of another type
        /// would throw InvalidCastException when All is enumerated. Private members such as the
        /// consts and _all fall outside the Public flag. The instance passed to GetValue is ignored
        /// because the fields are static.
        /// </summary>
        public static IEnumerable<SurveySettingDefinition> All
        {
            get 
            {
                return _all ?? (_all = typeof(SurveySettingDefinition)
                    .GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                    .Select(fieldInfo => (SurveySettingDefinition)fieldInfo.GetValue(new SurveySettingDefinition())));
            }            
        }

        /// <summary>
        /// Name is the identity of a definition: Equals, GetHashCode, ToString and the string
        /// conversion all read it, so two instances with the same Name compare equal.
        /// </summary>
        public string Name { get; private set; }

        public bool VisibleThroughPublicApi { get; private set; }

        public bool WritableThroughPublicApi { get; private set; }

        /// <summary>
        /// Null when the initializer omits it. Values are stored as strings, for example the text
        /// 15 for InterviewSessionTimeout.
        /// </summary>
        public string DefaultValue { get; private set; }

        public bool SendToCapiClient { get; private set; }

        public bool IsEditableWhenSurveyStarted { get; private set; }

        /// <summary>
        /// Null for definitions declared without one. When set, IsValid takes the raw string value
        /// and reports whether it parses or matches an allowed set.
        /// </summary>
        public ISurveySettingValidator Validator { get; private set; }

        /// <summary>
        /// Lets a definition be used wherever a string is expected, yielding its Name. A null
        /// definition converts to the empty string rather than to null.
        /// </summary>
        public static implicit operator String(SurveySettingDefinition setting)
        {

            if (setting == null)
            {
                return string.Empty;
            }

            return setting.ToString();
        }

        public override int GetHashCode()
        {
            // Hashes the Name string, so a definition and its Name string produce the same hash.
            // This agrees with Equals(object), which treats the two as equal.
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Compares Name with obj.ToString(), so a plain string holding the name counts as
            // equal: HideQuotaPage.Equals("HideQuotaPage") is true. This holds only from the
            // definition's side, since string.Equals returns false for any object that is not a
            // string.
            return obj != null && Name.Equals(obj.ToString(), StringComparison.Ordinal);
        }

        public bool Equals(SurveySettingDefinition other)
        {
            // The cast to object keeps the null test off the overloaded == and != operators, which
            // themselves call Equals.
            return (object)other != null && Name.Equals(other.Name, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            // Returns Name, which is what Equals(object) compares against. Two definitions with
            // the same Name are therefore equal through either Equals overload.
            return Name;
        }

        public static bool operator ==(SurveySettingDefinition @this, SurveySettingDefinition other)
        {
            // Two nulls are equal through ReferenceEquals, and a null left side with a non-null
            // right side is unequal. Otherwise the typed Equals decides by Name, so distinct
            // instances with the same Name compare equal. The object cast keeps the null check
            // from calling this operator again.
            return ReferenceEquals(@this, other) || ((object)@this != null && @this.Equals(other));
        }

        public static bool operator !=(SurveySettingDefinition @this, SurveySettingDefinition other)
        {
            // Defined as the negation of ==, so the two operators never disagree.
            return !(@this == other);
        }

        internal class BooleanValidator : ISurveySettingValidator
        {
            public bool IsValid(string value)
            {
                bool flag;
                // bool.TryParse accepts True or False in any letter case, with surrounding white
                // space allowed; null, empty text, 1 or yes fail. Only success matters, and the
                // parsed value is discarded.
                return bool.TryParse(value, out flag);
            }
        }

        internal class IntegerValidator : ISurveySettingValidator
        {
            public bool IsValid(string value)
            {
                int flag;
                // NumberStyles.Any with the invariant culture allows white space, a sign,
                // parentheses, thousands separators, a decimal point, an exponent and the currency
                // symbol, as long as the result is a whole Int32. For example, "1,000" passes,
                // "(5)" passes as -5 and "5.0" passes, while "5.5" fails and "3000000000" fails
                // because it overflows.
                return int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out flag);
            }
        }

        internal class QuotaTargetTypeValidator : ISurveySettingValidator
        {
            public bool IsValid(string value)
            {
                // Exact, case-sensitive match on WorkPackages or JointTargets; null, other casing
                // or padded text fail.
                return value == QuotaTargetTypeWorkPackagesName || value == QuotaTargetTypeJointTargetsName;
            }
        }

        internal class SurveyOrientationValidator : ISurveySettingValidator
        {
            public bool IsValid(string value)
            {
                // Only these three exact strings pass; "portrait" or null fail.
                return value == "Portrait" || value == "Landscape" || value == "DeviceOrientation";
            }
        }

        internal class SurveyTypeValidator : ISurveySettingValidator
        {
            public bool IsValid(string value)
            {
                // Null is screened first because Enum.IsDefined throws on a null value. With a
                // string, IsDefined matches enum member names exactly and case-sensitively, so
                // Basic passes while basic or a numeric string fails. typeof(SurveyType) names the
                // enum, not this class's SurveyType field, because typeof takes a type.
                return (value != null) && Enum.IsDefined(typeof(SurveyType), value);
            }
        }
    }
}
