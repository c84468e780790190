/*
 * Declares two fixed catalogs of numbered message texts: one for error results and one for entries
 * in a user activity log. Each catalog is a ResourceMap subclass with one private instance. Every
 * entry is a public static readonly ResourceItem built from an integer, a text and that instance.
 * Callers can name a message by field, as in TextResources.ErrorMessages.SurveyNotFound, and the
 * integer lets ErrorMessages.GetResource find the same item again by number. Both nested classes
 * declare Instance above their first item, because C# runs static field initializers from top to
 * bottom. TextResources.Init is the one entry that refers to both nested classes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace TordeRia.Nfield
{
    /// <summary>
    /// Static holder with no state of its own besides one constant. Callers reach messages through
    /// the two nested classes, whose instances are separate maps with separate number ranges.
    /// </summary>
    public static class TextResources
    {
        /// <summary>
        /// Internal, so only code inside this assembly sees it. As a const, its text is copied into
        /// every place that reads it at compile time, so changing it means rebuilding those
        /// readers. No member in this class reads it.
        /// </summary>
        internal const string ResourceNotFound = "Resource not found!";

        /// <summary>
        /// Startup entry that calls ErrorMessages.Init and then UserLogMessages.Init. Both of those
        /// bodies are empty, so swapping the two calls changes nothing. The method only gives
        /// startup code one place that names both catalogs.
        /// </summary>
        public static void Init()
        {
            // Reaches the error catalog first; its Init body does no work, so no item is read or
            // changed here.
            ErrorMessages.Init();
            // Reaches the log catalog second; as with the line above, the called body is empty.
            UserLogMessages.Init();
        }

        /// <summary>
        /// The suppression silences the analysis rule against public nested types. This layout
        /// needs them public, because callers write TextResources.ErrorMessages.SomeItem to pick an
        /// error.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
        public sealed class ErrorMessages:ResourceMap
        {
            /// <summary>
            /// Private, so code outside this class cannot create an ErrorMessages. Inside the class
            /// only the Instance field calls it, so every error item below is handed the same
            /// single map.
            /// </summary>
            private ErrorMessages()
            {
            }

            /// <summary>
            /// Must stay above every ResourceItem field. Static initializers run in textual order,
            /// so an item declared above this line would be built while Instance is still null and
            /// would receive null as its map.
            /// </summary>
            internal static readonly ErrorMessages Instance = new ErrorMessages();

            /// <summary>
            /// Finds an error item by number through the map's indexer. For example, GetResource(6)
            /// evaluates Instance[6], the number SurveyNotFound was created with. What happens for
            /// a number no field here uses, such as 32 or 83, is decided by ResourceMap's indexer,
            /// not by this method.
            /// </summary>
            public static ResourceItem GetResource(int key)
            {
                // Goes through the single Instance, so the lookup sees the same map that every
                // item below was constructed with.
                return Instance[key];
            }

            /// <summary>
            /// Empty body. It exists only so TextResources.Init has a member of this class to call.
            /// </summary>
            internal static void Init()
            {
            }

            /// <summary>
            /// CA2104 warns that readonly on a reference type freezes only the field, not the
            /// object it points to. ResourceItem is a reference type, so this item's object stays
            /// shared by every caller. Number 0 begins the error numbering.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem Ok = new ResourceItem(0,"Ok", Instance);

            /// <summary>
            /// Number 1. Its text has no placeholder, so formatting it needs no arguments.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SystemError = new ResourceItem(1,"SYSTEM ERROR", Instance);

            /// <summary>
            /// {0} is a composite-format slot. If formatted with string.Format and the argument
            /// "bad header", the text becomes "Protocol Error: bad header".
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem ProtocolError = new ResourceItem(2,"Protocol Error: {0}", Instance);

            /// <summary>
            /// One slot for the client type; with the argument "Kiosk", string.Format gives
            /// "Unsupported Client type: Kiosk".
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem UnsupportedClient = new ResourceItem(3,"Unsupported Client type: {0}", Instance);

            /// <summary>
            /// One slot; the argument "Pause" formats to "Command not implemented: Pause".
            /// Formatting with no argument at all would make string.Format throw FormatException.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem NotImplemented = new ResourceItem(4,"Command not implemented: {0}", Instance);

            /// <summary>
            /// Numbers 5 through 31 follow in steps of one, with no gaps and no repeats.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem NoSurveyServiceRunning = new ResourceItem(5,"No Survey Service is running", Instance);

            /// <summary>
            /// Number 6, the item that GetResource(6) returns through the map indexer.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyNotFound = new ResourceItem(6,"Survey not found", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem StartSurveyFailure = new ResourceItem(7,"Could not start survey", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CommandError = new ResourceItem(8,"Failure handling command", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DialerError = new ResourceItem(9,"Dialer reports error", Instance);

            /// <summary>
            /// Split over two lines only for width; the constructor arguments have the same form as
            /// the one-line entries.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewerNotActiveCati =
                new ResourceItem(10,"Interviewer not active for CATI", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewerNotFound = new ResourceItem(11,"Interviewer not found", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyInError = new ResourceItem(12,"Survey in error", Instance);

            /// <summary>
            /// The Gateway Station entries take 13, 14 and 15 in a row.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem GatewayStationNotFound = new ResourceItem(13,"Gateway Station not found", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem GatewayStationAlreadyWatched =
                new ResourceItem(14,"Gateway Station is already being watched", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem GatewayStationCannotBeWatched =
                new ResourceItem(15,"Gateway Station cannot be watched", Instance);

            /// <summary>
            /// Numbers 16 and 17 carry no placeholders, like most entries up to 31.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SampleExhausted = new ResourceItem(16,"Sample exhausted", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DialerDuplicateAgent = new ResourceItem(17,"Duplicate dialer agent name", Instance);

            /// <summary>
            /// Number 18, written with a space after the comma like the entries below; spacing in
            /// the call has no effect on the item.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DedicatedAppointmentUnavailable =
                new ResourceItem(18, "There is no dedicated interviewer appointment available", Instance);

            /// <summary>
            /// Numbers 19 and 20 continue the run; neither text has a slot.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem NoFmsRunning = new ResourceItem(19, "No Fieldwork Management Service is running", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem ServiceIdNotFound = new ResourceItem(20, "Service Id not found", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewingBlocked = new ResourceItem(21, "Interviewing is blocked on this survey", Instance);

            /// <summary>
            /// The respondent key entries take 22, 23 and 24 in a row, and later 90.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem RespondentKeyDoesNotExist = new ResourceItem(22, "Respondent key does not exist for this survey", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem RespondentKeyAlreadyUsed = new ResourceItem(23, "Respondent key has already been used", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem RespondentKeyRequired = new ResourceItem(24, "Respondent key is required for this survey", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyNotAvailable = new ResourceItem(25, "Survey not available", Instance);

            /// <summary>
            /// The Fieldwork state entries take 26 through 31, then 70 and 86 further down.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyFieldworkNotAllowed = new ResourceItem(26, "Fieldwork not allowed", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyFieldworkFinished = new ResourceItem(27, "Fieldwork has finished", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyAlreadyStarted = new ResourceItem(28, "Fieldwork is already started", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyCannotBeStarted = new ResourceItem(29, "Fieldwork cannot be started", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyNotStarted = new ResourceItem(30, "Fieldwork has not been started", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyNotClosed = new ResourceItem(31, "Fieldwork is not paused.", Instance);

            /// <summary>
            /// Number 33 follows 31. No field in this map uses 32, so a new entry may take it
            /// without clashing with any number declared here.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem FailureSavingChanges = new ResourceItem(33, "Failure saving changes", Instance);

            /// <summary>
            /// Numbers 34 to 36 are skipped before 37, and 38 to 40 after it, so the next field
            /// takes 41.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem NullRequestIdArray = new ResourceItem(37, "The Request Id Array is Null", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewerAssignmentNotFound = new ResourceItem(41, "Interviewer assignment not found", Instance);

            /// <summary>
            /// Number 42; the whole text is a fixed sentence with no slot, even though it names two
            /// causes.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyCannotBeStartedMissingQuestionnaire = new ResourceItem(42, "Fieldwork cannot be started. Questionnaire is not available or not valid.", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem QuotaTypeCannotBeChangedWhenQuotaDistributed = new ResourceItem(43, "Quota type can't be changed when quota is distributed.", Instance);

            /// <summary>
            /// 44 is followed by 46, so 45 is free in this map.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InvalidQuota = new ResourceItem(44, "invalid quota", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CanOnlyAssignSamplingPointsThatHaveTargets = new ResourceItem(46, "Can only assign sampling points that have allocated targets", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InvalidSurveyType = new ResourceItem(47, "Invalid Survey type", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CanOnlyAssignSamplingPointsThatAssignedToFieldworkOffice = new ResourceItem(48, "Can only assign sampling points that assigned to fieldwork office", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem OfficeNotFound = new ResourceItem(49, "Fieldwork office not found", Instance);

            /// <summary>
            /// One slot, which sits inside single quotes in the text. With the argument "SP-12",
            /// string.Format gives "...assigned to sampling point 'SP-12'".
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem OfficeAlreadyAssignedToSamplingPoint = new ResourceItem(50, "There is already another fieldwork office assigned to sampling point '{0}'", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CanOnlyAssignSamplingPointsToSameFieldworkOfficeAsInterviewer = new ResourceItem(51, "Can only assign sampling points to same fieldwork office as interviewer", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SamplingPointNotFound = new ResourceItem(52, "Sampling point not found", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem FieldworkOfficeNotFound = new ResourceItem(53, "Fieldwork Office not found", Instance);

            /// <summary>
            /// Numbers 54 and 55 cover the two quota name checks; neither has a slot.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem QuotaAttributeNameRequired = new ResourceItem(54, "Name for a quota attribute is required", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem QuotaLevelNameRequired = new ResourceItem(55, "Name for a quota level is required", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem QuotaStructureCannotChange = new ResourceItem(56, "Quota structure can not be changed when a fieldwork office is selected", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem QuotaStructureIsLockedForThisSurvey = new ResourceItem(57, "Quota structure is locked and can not be changed for this survey anymore", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem IncorrectFileUploaded = new ResourceItem(58, "Unable to save the selected file, incorrect file type loaded", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem LanguageNotFound = new ResourceItem(59, "Language not found", Instance);

            /// <summary>
            /// Number 60. The long text has no slot, so the message reads the same whichever
            /// sampling point caused it.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CanOnlyUnassignFieldworkOfficeThatDoesNotHaveInterviewerAssignments = new ResourceItem(60, "At least one of the sampling points has an interviewer assigment. Can only be unassigned from a fieldwork office when no interviewer is assigned", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewerUserNameAlreadyExists = new ResourceItem(61, "Interviewer username already exists", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InconsistentQuotaLevelId = new ResourceItem(62, "Try to update Quota Level counts based on invalid id", Instance);

            /// <summary>
            /// Numbers 63 and 64 both cover refusing an address delete, each for a different
            /// reason.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem AddressOfSamplingPointHasBeenUsedDeleteAddressIsNotAllowed =
                new ResourceItem(63, "Delete address is not allowed because this address has already been used.", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SamplingPointIsAssignedDeleteAddressIsNotAllowed =
                new ResourceItem(64, "Delete address is not allowed because SamplingPoint is assigned.", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CanOnlyAssignRegularOrSpareActiveSamplingPointsToAnInterviewer =
                new ResourceItem(65, "Can only assign regular or spare active sampling points to an interviewer", Instance);

            /// <summary>
            /// Number 66. The text has no slot, so the survey in question is not named in the
            /// message.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem EuroBarometerTypeSurveyOnlyAllowsRootLevelQuota =
                new ResourceItem(66, "Can only add a root level quota without any attributes to a Eurobarometer type survey", Instance);

            /// <summary>
            /// Split over two lines for width; number 67.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem QuotaFrameUniqueId =
                new ResourceItem(67, "The Id should be unique for the entire Quota frame", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyDoesNotHaveQuota =
                new ResourceItem(68, "The survey does not have any quota", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InvalidQuotaAttribute = new ResourceItem(69, "invalid quota attribute", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyCannotBeStopped = new ResourceItem(70, "Fieldwork cannot be stopped", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewerAlreadyAddedToSurvey =
                new ResourceItem(71, "Interviewer already added to survey", Instance);

            /// <summary>
            /// 72 and 73 cover refusing a SamplingPoint delete, each for a different reason,
            /// matching the address pair at 63 and 64.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem AddressOfSamplingPointHasBeenUsedDeleteSamplingPointIsNotAllowed =
                new ResourceItem(72, "Delete SamplingPoint is not allowed because there are used addresses.", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SamplingPointIsAssignedDeleteSamplingPointIsNotAllowed =
                new ResourceItem(73, "Delete SamplingPoint is not allowed because the SamplingPoint is assigned.", Instance);

            /// <summary>
            /// 74 and 75 both end their text with a period, unlike most entries above.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyPackageNotPublished = new ResourceItem(74, "The survey has not been published yet.", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyPublicIdNotFound = new ResourceItem(75, "The survey cannot be found.", Instance);

            /// <summary>
            /// The period after {0} is part of the text, so the argument "name taken." formats to
            /// "Unable to create survey: name taken..".
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem UnableToCreateSurvey = new ResourceItem(76, "Unable to create survey: {0}.", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewNotFound = new ResourceItem(77, "Interview not found.", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewFinished = new ResourceItem(78, "The interview is finished", Instance);

            /// <summary>
            /// One slot; with the argument "division by zero", string.Format gives "Execution
            /// error: division by zero".
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewExecutionError = new ResourceItem(79, "Execution error: {0}", Instance);
            /// <summary>
            /// 80 and 81 cover two outcomes of rule matching; neither takes arguments.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem RuleDoesNotMatch = new ResourceItem(80, "Rule does not match", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem RulesInconclusive = new ResourceItem(81, "Rule matches, but no child rules match", Instance);

            /// <summary>
            /// 82 is followed by 84; no field here uses 83.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyStopped = new ResourceItem(82, "The survey is stopped", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewEmergencyStopped = new ResourceItem(84, "Interview forcibly stopped", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewCompleted = new ResourceItem(85, "Interview was already completed", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyCannotBeFinished = new ResourceItem(86, "Fieldwork cannot be finished", Instance);
            /// <summary>
            /// 87 and 88 each take one argument after a colon, in the same form as Execution error
            /// at 79.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem ScriptLoadError = new ResourceItem(87, "Error loading script: {0}", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem FatalError = new ResourceItem(88, "Fatal error: {0}", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SamplingPointIsAlreadyAssignedToAnInterviewer =
                new ResourceItem(89, "One or more of the selected sampling points are already assigned to an interviewer.", Instance);

            /// <summary>
            /// The 50 is wording only. Nothing in this class checks the length of any key.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem RespondentKeyTooLong =
                new ResourceItem(90, "Respondent key must be 50 characters or less", Instance);

            /// <summary>
            /// Number 91, split over two lines; no slot.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem QuestionnaireUsesFeatureNotSupportedInTemplate =
                new ResourceItem(91, "The questionnaire uses features that are not supported in the current template", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DuplicateLanguage =
                new ResourceItem(92, "Language already exists", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem QuestionnaireNotFound = new ResourceItem(93, "Questionnaire not found", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem AllSamplingPointsShouldBeFromSameFieldworkOffice = new ResourceItem(94, "Not all sampling points in the selection belong to the same fieldwork office.", Instance);

            /// <summary>
            /// Number 95; the numbers from 92 to 101 run without gaps.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewerIdRequired = new ResourceItem(95, "Interviewer Id is required", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyCannotBeDeleted = new ResourceItem(96, "Could not be deleted. Pause or finish the survey first.", Instance);
            /// <summary>
            /// Number 97 is the many-survey counterpart of 96, and neither names the surveys
            /// involved.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem NotAllSurveysCanBeDeleted = new ResourceItem(97, "Not all surveys could be deleted. Pause or finish these surveys first.", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InvalidUrl = new ResourceItem(98, "Invalid URL", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem InterviewBlocked = new ResourceItem(99, "Interview blocked", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem AccessDisabledByDomainSetting = new ResourceItem(100, "Access disabled by domain setting", Instance);
            /// <summary>
            /// Number 101 is the last of the low run; the next entry jumps to 500.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem FiltersRequired = new ResourceItem(101, "Filters are required", Instance);


            /// <summary>
            /// A separate block starts at 500. The six connection-failure entries take 500 to 505
            /// in a row.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem RepositoryServiceConnectionFailure = new ResourceItem(500, "Repository Service Connection failure", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyServiceConnectionFailure = new ResourceItem(501, "Survey Service Connection failure", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem GatewayServiceConnectionFailure = new ResourceItem(502, "Gateway Service Connection failure", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DialerServiceConnectionFailure = new ResourceItem(503, "Dialer Service Connection failure", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DialerConnectionFailure = new ResourceItem(504, "Dialer Connection failure", Instance);
            /// <summary>
            /// Number 505 ends the connection block; the text says FmsGateway while the field name
            /// says Fms, and callers go by the field name.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem FmsServiceConnectionFailure = new ResourceItem(505, "FmsGateway Service Connection failure", Instance);


            /// <summary>
            /// 600 stands alone between the 500 block and the 2001 block.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CatiLicenseReached = new ResourceItem(600, "Cati license reached", Instance);

            /// <summary>
            /// The block from 2001 runs to 2007 without gaps.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem FieldworkManagementServiceConnectionFailure = new ResourceItem(2001, "Fieldwork Management Service Connection Failure", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyCannotBeDeployedNoQuestionnaire = new ResourceItem(2002, "The survey cannot be deployed because there is no questionnaire.", Instance);
            /// <summary>
            /// \n is a C# line-feed escape, so the argument lands on its own line. With "Q3:
            /// missing label", the formatted text is the sentence, a line break, then "Q3: missing
            /// label".
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyCannotBeDeployedErrorInQuestionnaire = new ResourceItem(2003, "The survey cannot be deployed because the questionnaire contains errors: \n{0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyCannotBeDeployedNoSampleTable = new ResourceItem(2004, "The survey cannot be deployed because there is no sample table.", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyCannotBeDeployedEmptySampleTable = new ResourceItem(2005, "The survey cannot be deployed because the sample table is empty.", Instance);
            /// <summary>
            /// Takes two arguments, {0} then {1}. With "Age" and "A1", string.Format gives "The
            /// Quota Level Age (A1) cannot be created!". Passing only one argument would make
            /// string.Format throw FormatException.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CannotCreateQuotaLevel = new ResourceItem(2006, "The Quota Level {0} ({1}) cannot be created!", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem StoringAnswerDataFailed = new ResourceItem(2007, "Storing answer data failed", Instance);
            
            /// <summary>
            /// The block from 3001 to 3004 follows. This text takes one argument, placed after a
            /// colon.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem OdinParserError = new ResourceItem(3001, "Odin Parser returned the following error(s): {0}", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DatabaseError = new ResourceItem(3002, "Database error", Instance);

            /// <summary>
            /// Number 3003. The mime type is literal text here; nothing in this class inspects any
            /// content.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem OnlyMultipartFormDataMimeContentSupported = new ResourceItem(3003, "Only multipart/form-data mime content is supported.", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem OnlySingleDatabaseUploadPerRequestAllowed = new ResourceItem(3004, "Only a single database per request may be uploaded.", Instance);

            /// <summary>
            /// 4000 is the highest number in this map and stands alone.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem ServiceStoppingError = new ResourceItem(4000, "Service is stoppping", Instance);
        }

        /// <summary>
        /// Same nested-type suppression as ErrorMessages, so callers write
        /// TextResources.UserLogMessages.SomeItem.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
        public sealed class UserLogMessages:ResourceMap
        {
            /// <summary>
            /// Private, so only the Instance field below creates a UserLogMessages, and every log
            /// item shares that one map.
            /// </summary>
            private UserLogMessages()
            {
            }

            /// <summary>
            /// Empty body, present so TextResources.Init can name this class. Being a method, its
            /// place above Instance has no effect on initialization order.
            /// </summary>
            internal static void Init()
            {
            }

            /// <summary>
            /// Must stay above LogOn and every other item. Static initializers run in textual
            /// order, so an item declared higher would receive a null map.
            /// </summary>
            internal static readonly UserLogMessages Instance = new UserLogMessages();

            /// <summary>
            /// Numbering restarts at 1 here. This map is a separate instance from ErrorMessages, so
            /// log number 1 and error number 1 belong to different maps.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem LogOn = new ResourceItem(1,"Log on", Instance);

            /// <summary>
            /// One slot for the image; the argument "logo.png" formats to "Upload image logo.png".
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem UploadImage = new ResourceItem(2,"Upload image {0}", Instance);
            /// <summary>
            /// Number 88 sits out of order between 2 and 3. Numbers in this class are unique but
            /// not sorted, so a new entry must be checked against every number here, not just the
            /// last one.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem UploadInterviewerInstructions = new ResourceItem(88, "Upload interviewer instructions {0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem UploadTemplate = new ResourceItem(3,"Upload template: {0}", Instance);

            /// <summary>
            /// Numbers 3 through 22 run without gaps, apart from the 88 placed above.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem ChangePassword = new ResourceItem(4,"Change password", Instance);
            /// <summary>
            /// Create, edit and delete user take 5, 6 and 7, each with one slot after a colon.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CreateUser = new ResourceItem(5,"Create user: {0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem EditUser = new ResourceItem(6,"Edit user: {0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DeleteUser = new ResourceItem(7,"Delete user: {0}", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem UpdateEmailSettings = new ResourceItem(8,"Update email settings", Instance);
            /// <summary>
            /// Number 9 has a slot while 10 does not, so only the add entry names the texts
            /// involved.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem AddEmailTexts = new ResourceItem(9,"Add email texts {0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem UpdateEmailTexts = new ResourceItem(10, "Update email texts", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DeleteSurvey = new ResourceItem(11,"Delete survey {0}", Instance);

            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem EditSurvey = new ResourceItem(12,"Edit survey {0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem UpdateRelocations = new ResourceItem(13,"Update relocations", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem EditNavigationButtons = new ResourceItem(14, "Edit navigation buttons", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem UploadQuestionnaire = new ResourceItem(15, "Upload questionnaire {0}", Instance);
            /// <summary>
            /// {0} holds a count: the argument 12 formats to "Reset 12 suspended interviews".
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem ResetSuspendedInterviews = new ResourceItem(16, "Reset {0} suspended interviews", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem ImportSample = new ResourceItem(17, "Import sample", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem AddSurveyLanguage = new ResourceItem(18, "Add survey language {0}", Instance);
            /// <summary>
            /// Two slots in order. "en" and "fr" format to "Change survey language from en to fr",
            /// so swapping the arguments reverses the message.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem ChangeSurveyLanguage = new ResourceItem(19, "Change survey language from {0} to {1}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DeleteSurveyLanguage = new ResourceItem(20, "Delete survey language {0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CreateSurvey = new ResourceItem(21, "Create survey {0}", Instance);
            /// <summary>
            /// Number 22 ends this run; 23 and 24 are not used in this map.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem EditTranslations = new ResourceItem(22, "Edit translations", Instance);
            

            /// <summary>
            /// The three fieldwork entries take 25, 26 and 27 with no slots.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem FieldworkStarted = new ResourceItem(25,"Fieldwork started", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem FieldworkStopped = new ResourceItem(26,"Fieldwork stopped", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem FieldworkFinished = new ResourceItem(27,"Fieldwork finished", Instance);

            /// <summary>
            /// Number 28. The password entries for users (28) and interviewers (32) are separate
            /// items.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem ResetPassword = new ResourceItem(28,"Reset password for user: {0}", Instance);

            /// <summary>
            /// Interviewer entries take 29 to 32, each with one slot after a colon.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CreateInterviewer = new ResourceItem(29,"Create interviewer: {0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem EditInterviewer = new ResourceItem(30,"Edit interviewer: {0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DeleteInterviewer = new ResourceItem(31,"Delete interviewer: {0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem ResetPasswordInterviewer = new ResourceItem(32,"Reset password for interviewer: {0}", Instance);

            /// <summary>
            /// Theme entries take 33 and 34.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem UploadTheme = new ResourceItem(33,"Upload theme: {0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DeleteTheme = new ResourceItem(34,"Delete theme: {0}", Instance);

            /// <summary>
            /// Office entries take 35, 36 and 37.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CreateOffice = new ResourceItem(35,"Create office: {0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem EditOffice = new ResourceItem(36,"Edit office: {0}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DeleteOffice = new ResourceItem(37,"Delete office: {0}", Instance);

            /// <summary>
            /// Sampling point entries use 38, 40, 41 and 42, declared out of order, and 39 is not
            /// used. With "S1" and "P7", this text formats to "Delete sampling point:
            /// survey:S1,samplingpoint:P7".
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DeleteSamplingPoint = new ResourceItem(38,"Delete sampling point: survey:{0},samplingpoint:{1}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem EditSamplingPoint = new ResourceItem(42,"Edit sampling point: survey:{0},samplingpoint:{1}", Instance);

            /// <summary>
            /// Response code entries use 60, 61 and 62, with 62 declared after the sampling point
            /// entries below.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DeleteResponseCode = new ResourceItem(60,"Delete response code: survey:{0},response code:{1}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem EditResponseCode = new ResourceItem(61,"Edit response code: survey:{0},response code:{1}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CreateSamplingPoint = new ResourceItem(40,"Create sampling point: survey:{0},samplingpoint:{1}", Instance);
            /// <summary>
            /// Three slots. "S1", "P7" and "L2" format to "Edit sampling point quota target:
            /// survey:S1,samplingpoint:P7,level:L2".
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem EditSamplingPointQuotaTarget =
                new ResourceItem(41,"Edit sampling point quota target: survey:{0},samplingpoint:{1},level:{2}", Instance);
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CreateResponseCode = new ResourceItem(62,"Create response code: survey:{0},response code:{1}", Instance);
            /// <summary>
            /// Number 47; one slot naming the survey.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem AddSurveyScript =
                new ResourceItem(47,"Add odin script to survey {0}", Instance);

            /// <summary>
            /// Number 43 fills the gap just above the sampling point numbers.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DeleteImage = new ResourceItem(43, "Delete image {0}", Instance);

            /// <summary>
            /// Number 66; log numbers are independent of the error map, where 66 is also used.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem CreateQuota = new ResourceItem(66, "Create quota: {0}", Instance);

            /// <summary>
            /// The text ends in a space, which is kept as part of the stored text. It has no slot,
            /// so formatting adds nothing after it.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem SurveyPublish = new ResourceItem(87, "Publish Survey ", Instance);
            

            /// <summary>
            /// Two slots, the old state then the new: "Open" and "Approved" give "Change Interview
            /// Quality State from Open to Approved".
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem ChangeInterviewQualityState = new ResourceItem(72, "Change Interview Quality State from {0} to {1}", Instance);

            /// <summary>
            /// Number 65, the last item declared in this class.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
            public static readonly ResourceItem DeleteDomain = new ResourceItem(65, "Delete Domain {0}", Instance);

            /// <summary>
            /// Read-only view of the log map's AllValues. Only this class has such a property;
            /// ErrorMessages has none. What AllValues holds, and in what order, is defined by
            /// ResourceMap.
            /// </summary>
            public static IEnumerable<ResourceItem> All
            {
                get { return Instance.AllValues; }
            }
        }
    }

    
}
