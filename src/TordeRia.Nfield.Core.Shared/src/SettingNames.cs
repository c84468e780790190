/*
 * Collects string constants: configuration key names, storage container, table, cache and file
 * names, template folder paths, and table or container name formats with one {0} placeholder.
 * Nothing is computed here. Any lookup through these constants sees only the string value, not the
 * constant's name, and many values differ from their names. Every member is const, so the C#
 * compiler copies each value into every assembly that uses it. A changed value only takes effect
 * in assemblies rebuilt against this one.
 */
namespace TordeRia.Nfield
{
    /// <summary>
    /// Static class with const members only, so it has no instances and no state; renaming a member
    /// breaks its callers at compile time.
    /// </summary>
    public static class SettingNames
    {
        /// <summary>
        /// The key text is "RequireKey", not the constant's name; any lookup through this constant
        /// uses that shorter text.
        /// </summary>
        public const string RespondentKeyRequired = "RequireKey";
        public const string UseDialer = "UseDialer";
        public const string DialerMode = "DialerMode";
        public const string DialerAbandonedCallRate = "DialerAbandonedCallRate";
        public const string DialerNoAnswerTime = "DialerNoAnswerTime";
        public const string DialerParameters = "DialerParameters";
        public const string DialerNames = "DialerNames";
        public const string DialerCallDevice = "DialerCallDevice";
        /// <summary>
        /// These five response keys use shortened spellings ("Noanswer", "Ansdev", "Infotone",
        /// "Wrongnr") that differ from the constant names, so keep the text exactly as written.
        /// </summary>
        public const string DialerResponseNoAnswer = "DialerResponseNoanswer";
        public const string DialerResponseAnsweringDevice = "DialerResponseAnsdev";
        public const string DialerResponseBusy = "DialerResponseBusy";
        public const string DialerResponseInformationTone = "DialerResponseInfotone";
        public const string DialerResponseWrongNumber = "DialerResponseWrongnr";
        /// <summary>
        /// The value "DialerResponse" is also the leading part of each of the five keys above, so a
        /// match on key prefix rather than equality would hit all six.
        /// </summary>
        public const string DialerResponse = "DialerResponse";
        public const string DialerNumberPrefix = "DialerNumberPrefix";
        /// <summary>
        /// Value shortens the constant name to "DialerRNumberPrefix"; search configuration for that
        /// text.
        /// </summary>
        public const string DialerLocalRemoteNumberPrefix = "DialerRNumberPrefix";
        /// <summary>
        /// Key text ends in "Dir", shorter than the constant name.
        /// </summary>
        public const string DialerRecordingDirectory = "DialerRecordingDir";
        public const string DialerSoundInputType = "DialerSoundInput";
        /// <summary>
        /// The constant says Reconnect, but the key text says Disconnect; a configuration entry
        /// must be named "DialerDisconnectStationTimeout" to be found through this constant.
        /// </summary>
        public const string DialerReconnectStationTimeout = "DialerDisconnectStationTimeout";
        public const string InterviewerMustExist = "InterviewerMustExist";
        public const string UnknownInterviewerName = "UnknownInterviewerName";
        public const string WatchShowType = "WatchShowType";
        public const string ReconnectSurveyServiceTimeout = "ReconnectSurveyServiceTimeout";
        public const string HideWatched = "HideWatched";
        /// <summary>
        /// The Client prefix exists only in the constant names from here through
        /// ClientHandoverType; none of their key strings contain it, e.g. ClientPlayUsingDialDll
        /// holds "PlayUsingDialDll".
        /// </summary>
        public const string ClientPlayUsingDialDll = "PlayUsingDialDll";
        public const string ClientRecordUsingDialDll = "RecordUsingDialDll";
        /// <summary>
        /// Value ends in upper-case "DLL" where the two keys above use "Dll"; the exact casing is
        /// part of the string any comparison sees.
        /// </summary>
        public const string ClientDigitsUsingDialDll = "DigitsUsingDialDLL";
        public const string ClientAutoContinueTime = "AutoContinueTime";
        public const string ClientWaitDialConnected = "WaitDialConnected";
        public const string ClientSendSoundToWatch = "SendSoundToWatch";
        public const string ClientSampleOffHook = "SampleOffHook";
        public const string ClientShowContinueNextSample = "ShowContinueNextSample";
        public const string ClientAutoResponseBusy = "AutoResponseBusy";
        public const string ClientAutoResponseBadAddress = "AutoResponseBadAddress";
        public const string ClientAutoResponseNoAnswer = "AutoResponseNoAnswer";
        public const string ClientAutoResponseReject = "AutoResponseReject";
        /// <summary>
        /// Key text is shortened to "AutoResponseUnreach".
        /// </summary>
        public const string ClientAutoResponseUnreachable = "AutoResponseUnreach";
        public const string ClientButtonType = "ButtonType";
        public const string ClientChaseOk = "ChaseOk";
        public const string ClientAutoDeselect = "AutoDeselect";
        public const string ClientScaleInitValue = "ScaleInitValue";
        public const string ClientDoubleEnter = "DoubleEnter";
        public const string ClientFormEnterNext = "FormEnterNext";
        /// <summary>
        /// Keys from here to ClientDoubleClickAsOk are shortened forms: "DelError", "ReplaceSel",
        /// "OpenReplaceSel", "DblClk".
        /// </summary>
        public const string ClientDeleteError = "DelError";
        public const string ClientReplaceSelection = "ReplaceSel";
        public const string ClientOpenReplaceSelection = "OpenReplaceSel";
        public const string ClientDoubleClickAsOk = "DblClk";
        public const string ClientCentreCodes = "CentreCodes";
        public const string ClientMaxIdleTime = "MaxIdleTime";
        public const string ClientF10OnlyAutomatic = "F10OnlyAutomatic";
        public const string ClientNoEnterTxt = "NoEnterTxt";
        public const string ClientHideCodes = "HideCodes";
        public const string ClientLineHeight = "LineHeight";
        public const string ClientShowPenKeyboard = "ShowPenKeyboard";
        public const string ClientShowChecks = "ShowChecks";
        public const string ClientEditOpenConfirm = "EditOpenConfirm";
        public const string ClientUseClock = "UseClock";
        public const string ClientUseCalendar = "UseCalendar";
        /// <summary>
        /// These four values are all upper case, unlike the mixed-case keys around them; "HIDE" is
        /// a different string from "HideCodes", and "F10" from "F10OnlyAutomatic".
        /// </summary>
        public const string ClientHide = "HIDE";
        public const string ClientF10 = "F10";
        public const string ClientEditOpen = "EDITOPEN";
        public const string ClientStartOpen = "STARTOPEN";
        public const string ClientStoreDialNumber = "StoreDialNumber";
        public const string ClientMaxIntroTime = "MaxIntroTime";
        /// <summary>
        /// Key text is "SecondNumberInAppDlg", shorter than the constant name.
        /// </summary>
        public const string ClientSecondNumberInAppointmentDialog = "SecondNumberInAppDlg";
        public const string ClientPlayUsingDialer = "PlayUsingDialer";
        public const string ClientHideTelephoneNumber = "HideTelnr";
        public const string ClientRecordUsingDialer = "RecordUsingDialer";
        public const string ClientAutoCodeDialResult = "AutoCodeDialResult";
        public const string ClientShowQuotaDialog = "ShowQuotaDialog";
        /// <summary>
        /// Value capitalises the O in "HandOverType", unlike the constant name.
        /// </summary>
        public const string ClientHandoverType = "HandOverType";
        /// <summary>
        /// Where a constant below ends in Setting, the key string drops that suffix, e.g.
        /// CapiEnabledSetting holds "CapiEnabled".
        /// </summary>
        public const string CapiEnabledSetting = "CapiEnabled";
        public const string CawiEnabledSetting = "CawiEnabled";
        /// <summary>
        /// Key text is "AllPIInformationInDatabaseEnabled", which does not follow the constant name
        /// letter for letter.
        /// </summary>
        public const string AllPIIInDatabaseEnabledSetting = "AllPIInformationInDatabaseEnabled";
        public const string IsJaltedexDomainSetting = "IsJaltedexDomain";
        /// <summary>
        /// Names the entry that holds an email API key; no key value is in this class.
        /// </summary>
        public const string EmailApiKeySetting = "EmailApiKey";
        public const string DefaultEmailFromAddress = "DefaultEmailFromAddress";
        public const string DefaultEmailReplyToAddress = "DefaultEmailReplyToAddress";
        public const string DomainAccessibilityRestrictionSetting = "DomainAccessibilityRestriction";
        /// <summary>
        /// Only the key names for the password rules are defined here; no defaults or allowed
        /// ranges for their values appear in this class.
        /// </summary>
        public const string MinPasswordLengthSetting = "MinPasswordLength";
        public const string MinCharsetsInPasswordSetting = "MinCharsetsInPassword";
        public const string PasswordHistoryLengthSetting = "PasswordHistoryLength";
        public const string MaxPasswordAgeSetting = "MaxPasswordAge";
        public const string AgeWarnThresholdSetting = "AgeWarnThreshold";
        public const string ChangePasswordRequiredSetting = "ChangePasswordRequired";
        public const string EnabledFeaturesSetting = "EnabledFeatures";
        public const string DeploymentUrlSetting = "DeploymentUrl";
        /// <summary>
        /// Names the entry holding a connection string; it is not a connection string itself.
        /// </summary>
        public const string EventHubConnectionStringSetting = "EventHubConnectionString";
        public const string EventHubNameSetting = "EventHubName";
        public const string IsTestDomainSetting = "IsTestDomain";
        /// <summary>
        /// The three interviewing URL keys drop "Base" and "Redirector" from their constant names:
        /// "InterviewingUrl", "LiveInterviewingUrl", "TestInterviewingUrl".
        /// </summary>
        public const string InterviewingBaseUrl = "InterviewingUrl";
        public const string RedirectorLiveInterviewingBaseUrl = "LiveInterviewingUrl";
        public const string RedirectorTestInterviewingBaseUrl = "TestInterviewingUrl";

        /// <summary>
        /// Key text "SurveyCatalog" shares no words with the constant name; search configuration
        /// for that text.
        /// </summary>
        public const string NfieldDatabaseConnectionStringSetting = "SurveyCatalog";

        /// <summary>
        /// From here the values are storage names rather than setting keys; each ContainerName
        /// value up to SurveyPackagesContainerName is lowercase words joined by hyphens, which
        /// meets Azure Blob Storage container naming rules.
        /// </summary>
        public const string ImageContainerName = "survey-images";
        public const string InvitationImagesContainerName = "invitation-images";
        public const string QuestionnaireContainerName = "survey-scripts";
        public const string InterviewerInstructionsContainerName = "survey-interviewer-instructions";
        /// <summary>
        /// A file name, not a container: mixed case with no extension, unlike the container values
        /// around it.
        /// </summary>
        public const string InterviewerInstructionsFileName = "InterviewerInstructions";
        public const string SuspendDataContainerName = "suspend-data";
        /// <summary>
        /// Cache names are PascalCase with no hyphens, unlike the container names; three more
        /// follow at the end of this group.
        /// </summary>
        public const string ResumeDataCacheName = "ResumeData";
        public const string StagedFilesContainerName = "staged-files";
        public const string MediaFileDownloadsContainerName = "media-downloads";
        public const string NewDataDownloadsContainerName = "data-downloads";
        public const string InterviewStateContainerName = "interview-state";
        public const string SurveyPackagesContainerName = "survey-packages";
        /// <summary>
        /// "SurveyState" and "SurveyType" match two enum type names in this namespace as text only;
        /// nothing here links the cache names to those enums.
        /// </summary>
        public const string InterviewStateCacheName = "InterviewState";
        public const string SurveyStateCacheName = "SurveyState";
        public const string SurveyTypeCacheName = "SurveyType";

		// CDN settings
		public const string AzureServiceCdnUrl = "AzureServiceCDNUrl";
        /// <summary>
        /// Key text uses upper-case "CDN", as does the entry above it.
        /// </summary>
        public const string AzureStorageCdnUrl = "AzureStorageCDNUrl";

        // Sync related settings
        public const string SignedDataHandling = "SignedDataHandling";

        // AppInsights settings
        public const string ApplicationInsightsInstrumentationKey = "APPINSIGHTS_INSTRUMENTATIONKEY";

        /// <summary>
        /// Both are only key names; how their values are turned into dates is not decided in this
        /// class.
        /// </summary>
        public const string NewCountStartDate = "NewCountStartDate";
        public const string NewWorkLogStartDate = "NewWorkLogStartDate";

        public const string WarmUpLive = "WarmUpLive";
        public const string SurveyInactivityThreshold = "SurveyInactivityThreshold";
        public const string ScheduledRecycling = "ScheduledRecycling";
        public const string WarmUpTest = "WarmUpTest";
        public const string SurveyCache = "SurveyCache";
        public const string DeploymentName = "DeploymentName";
        /// <summary>
        /// Same text as AzureWebJobsServiceBus below, so both constants name the same configuration
        /// entry; changing one value alone would split them.
        /// </summary>
        public const string AzureServiceBus = "AzureWebJobsServiceBus";

        public const string ReportingEventQueue = "ReportingEventQueue";
        public const string ReportingServiceBus = "ReportingServiceBus";
        public const string InterviewingRequestResponseTopicName = "InterviewingRequestResponseTopicName";

        public const string ComposerBaseAddress = "ComposerBaseAddress";
        /// <summary>
        /// Key text is shortened to "ComposerAuthSecret"; like the other Composer entries, it names
        /// a setting, not a secret value.
        /// </summary>
        public const string ComposerAuthenticationSecret = "ComposerAuthSecret";
        public const string ComposerSecretKey = "ComposerSecretKey";
        public const string ComposerClientId = "ComposerClientId";
        public const string ComposerApiBaseAddress = "ComposerApiBaseAddress";
        /// <summary>
        /// Names the entry that holds the decryption key; no key material is in this class.
        /// </summary>
        public const string DatabaseUserDecryptionKey = "DatabaseUserDecryptionKey";

        /// <summary>
        /// The first two match the connection setting names the Azure WebJobs SDK uses by default.
        /// </summary>
        public const string AzureWebJobsStorage = "AzureWebJobsStorage";
        public const string AzureWebJobsServiceBus = "AzureWebJobsServiceBus";
        public const string AzureStorageLogs = "AzureStorageLogs";

        public const string EnableAntiForgeryValidation = "EnableAntiForgeryValidation";

        public const string DefaultTemplateName = "DefaultTemplate";

        /// <summary>
        /// The three template containers use the lowercase hyphenated container form; the constants
        /// after them are mixed-case folder names.
        /// </summary>
        public const string TemplateContentContainerName = "templates-content";
        public const string TemplateViewContainerName = "templates-view";
        public const string TemplateRuleContainerName = "templates-rule";
        /// <summary>
        /// The verbatim @ prefix changes nothing in these values, since none contains a backslash.
        /// </summary>
        public const string TemplateScripts = @"Scripts";
        public const string TemplateContent = @"Content";
        /// <summary>
        /// A two-level relative path joined by a forward slash, unlike the single-segment folder
        /// names above.
        /// </summary>
        public const string TemplateViews = @"Views/Interview";

        /// <summary>
        /// File name with its extension, next to the folder name "Rules".
        /// </summary>
        public const string TemplateRuleFileName = "template.rule";
        public const string TemplateRules = @"Rules";

        public const string TemplateCompiledFileContainerName = "templates-compiled";
        /// <summary>
        /// The compiled outputs are two separately named files, a .zip archive and a .dll, and the
        /// extensions are part of each value.
        /// </summary>
        public const string CompiledTemplateFileName = "compiledtemplate.zip";
        public const string OnlineCompiledTemplateFileName = "onlinecompiledtemplate.dll";
        public const string TemplateCompiled = @"Compiled";
        public const string ThemeContentContainerName = "themes-content";
        /// <summary>
        /// Folder text is lowercase "themes", unlike "Zips" and the other template folder names.
        /// </summary>
        public const string TemplateThemes = @"themes";
        public const string ThemeZips = @"Zips";

        public const string ThemeZipFileName = "theme.zip";
        public const string ThemeZipFileContainerName = "theme-zip";

        public const string CapiSurveyDataQueue = "CapiSurveyDataQueue";
        /// <summary>
        /// Key only; no unit or default for the timeout is set in this class.
        /// </summary>
        public const string MessageQueueVisibilityTimeout = "MessageQueueVisibilityTimeout";

        public const string TaskRequestQueueManager = "TaskRequestQueueManager";
        public const string TaskRequestQueueCawi = "TaskRequestQueueCawi";

        public const string SurveyInstructionsContainerName = "survey-instructions";
        public const string SamplingPointImagesContainerName = "samplingpoint-images";

        // Root of the unzipped asset files in InterviewContent Storage
        public const string InterviewContentRoot = @"/InterviewContent";

        /// <summary>
        /// Despite the Header suffix in the name, the value is only the text "CapiClientVersion".
        /// </summary>
        public const string CapiClientVersionHeader = "CapiClientVersion";

        /// <summary>
        /// Generic container name "downloads", distinct from "data-downloads" and "media-downloads"
        /// above.
        /// </summary>
        public const string PreparedDownloadsContainerName = "downloads";

        /// <summary>
        /// Format string with one {0} slot for string.Format; for example,
        /// string.Format(CapiInterviewIdMappingDataTableNameFormat, 42) gives
        /// "CapiInterviewIdMappingTable42", so each argument value yields its own table name.
        /// </summary>
        public const string CapiInterviewIdMappingDataTableNameFormat = "CapiInterviewIdMappingTable{0}";
        public const string SurveySamplingPointImagesTableName = "SurveySamplingPointImages";
        public const string ActivityTableName = "activities";
        public const string StagedFileTableName = "stagedfiles";
        public const string SurveyMediaFilesTableName = "SurveyMediaFiles";
        /// <summary>
        /// Also a one-slot format: an argument of 7 gives "SurveyParaData7".
        /// </summary>
        public const string CapiSurveyParaDataTableNameFormat = "SurveyParaData{0}";
        public const string CapiUnexpectedErrorsLog = "CapiUnexpectedErrorsLog";
        public const string CapiUnexpectedErrorsDataBlobContainerName = "capiunexpectederrorsdata";
        /// <summary>
        /// One-slot format with a hyphen before the slot: an argument of "abc" gives
        /// "CapiCapturedMedia-abc".
        /// </summary>
        public const string CapiCapturedMediaBlobContainerFormat = "CapiCapturedMedia-{0}";
        public const string CapiCapturedMediaTemporaryBlobContainerName = "CapiCapturedMediaTemporaryBlobContainer";

        /// <summary>
        /// Three table names sharing the DeletedDomain prefix.
        /// </summary>
        public const string DeletedDomainLogsTableName = "DeletedDomainLogs";
        public const string DeletedDomainSurveysTableName = "DeletedDomainSurveys";
        public const string DeletedDomainTemplatesTableName = "DeletedDomainTemplates";

        public const string TemplateFilesTableName = "TemplateFiles";

        /// <summary>
        /// One-slot format: an argument of 3 gives "InterviewerWork3".
        /// </summary>
        public const string CapiInterviewerWorkDataTableNameFormat = "InterviewerWork{0}";

        public const string GlobalRecordingConstant = "silent";

        #region Application insights specific settings

        /// <summary>
        /// Key only; the region label above has no effect on the constant, since the compiler
        /// ignores regions.
        /// </summary>
        public const string MaxConcurrentTasks = "MaxConcurrentTasks";

        /// <summary>
        /// Setting used to acquire management certificate
        /// </summary>
        public const string SubscriptionId = "SubscriptionId";

        /// <summary>
        /// The Thumbprint of the certificate used for invoking Azure management API
        /// </summary>
        public const string AzureManagementCertificate = "WEBSITE_LOAD_CERTIFICATES";

        #endregion

        #region IIdentityService Specific settings

        /// <summary>
        /// Setting used to enable or disable application wide maintenance
        /// </summary>
        public const string EnableMaintenanceMode = "EnableMaintenanceMode";

        /// <summary>
        /// Setting used to indicate which IDS instance is being used
        /// </summary>
        public const string IdentityService = "IdentityService";

        /// <summary>
        /// Setting holding the build version
        /// </summary>
        public const string BuildVersion = "BuildVersion";
        #endregion
    }
}
