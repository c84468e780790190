/*
 * Gathers configuration identifiers as constants. Two [Flags] enums describe required interviewing
 * modes and enabled survey features as bit sets. A flat static class holds string constants that
 * are grouped only by comments. Most strings are Pascal-case keys; some are upper case with
 * underscores, some are file names, paths or container names, and several are composite format
 * templates whose {0} must be filled in before use. Because the strings are const, each value is
 * copied into every assembly that uses it at compile time, so an edited value reaches callers only
 * once they are rebuilt.
 */
namespace TordeRia.Nfield
{
    using System;

    /// <summary>
    /// Each member is a distinct power of two so modes can be combined: RequireCapi | RequireCati
    /// is 5 and has both bits set. None is 0, and Enum.HasFlag(None) returns true for any value, so
    /// test for None with equality instead.
    /// </summary>
    [Flags]
    public enum SurveyDomainSettings
    {
        None = 0,
        RequireCapi = 1,
        RequireCawi = 2,
        RequireCati = 4
    }
    
    /// <summary>
    /// Only the string values matter to any comparison; the member names exist solely in code.
    /// Renaming a member is therefore harmless, while editing a value changes which entry is meant
    /// in every place compiled against it.
    /// </summary>
    public static class SettingNames
    {
        
        // Interview settings
        public const String RespondentKeyRequired = "RequireKey";

        // Dialer settings
        public const String UseDialer = "UseDialer";
        /// <summary>
        /// Groups below are marked only by comments and the class itself is flat, so member names
        /// must be unique across all of them, while the string values carry no such check and may
        /// repeat.
        /// </summary>
        public const String DialerMode = "DialerMode";
        public const String DialerAbandonedCallRate = "DialerAbandonedCallRate";
        public const String DialerNoAnswerTime = "DialerNoAnswerTime";
        public const String DialerParameters = "DialerParameters";
        public const String DialerNames = "DialerNames";
        public const String DialerCallDevice = "DialerCallDevice";
        /// <summary>
        /// Several values differ from their member names: this one ends in "Noanswer", and further
        /// down DialerReconnectStationTimeout holds "DialerDisconnectStationTimeout". Whatever
        /// reads these keys sees only the stored text, so keep values as written when renaming
        /// members.
        /// </summary>
        public const String DialerResponseNoAnswer = "DialerResponseNoanswer";
        public const String DialerResponseAnsweringDevice = "DialerResponseAnsdev";
        public const String DialerResponseBusy = "DialerResponseBusy";
        public const String DialerResponseInformationTone = "DialerResponseInfotone";
        public const String DialerResponseWrongNumber = "DialerResponseWrongnr";
        public const String DialerResponse = "DialerResponse";
        public const String DialerNumberPrefix = "DialerNumberPrefix";
        public const String DialerLocalRemoteNumberPrefix = "DialerRNumberPrefix";
        public const String DialerRecordingDirectory = "DialerRecordingDir";
        public const String DialerSoundInputType = "DialerSoundInput";
        public const String DialerReconnectStationTimeout = "DialerDisconnectStationTimeout";
        public const String InterviewerMustExist = "InterviewerMustExist";
        public const String UnknownInterviewerName = "UnknownInterviewerName";
        public const String WatchShowType = "WatchShowType";
        public const String ReconnectSurveyServiceTimeout = "ReconnectSurveyServiceTimeout";
        public const String HideWatched = "HideWatched";

        // Client settings
        public const String ClientPlayUsingDialDll = "PlayUsingDialDll";
        public const String ClientRecordUsingDialDll = "RecordUsingDialDll";
        /// <summary>
        /// This value ends in upper-case "DLL" while the two keys above end in "Dll"; a
        /// case-sensitive match succeeds only with the exact spelling kept here.
        /// </summary>
        public const String ClientDigitsUsingDialDll = "DigitsUsingDialDLL";
        public const String ClientAutoContinueTime = "AutoContinueTime";
        public const String ClientWaitDialConnected = "WaitDialConnected";
        public const String ClientSendSoundToWatch = "SendSoundToWatch";
        public const String ClientSampleOffHook = "SampleOffHook";
        public const String ClientShowContinueNextSample = "ShowContinueNextSample";
        public const String ClientAutoResponseBusy = "AutoResponseBusy";
        public const String ClientAutoResponseBadAddress = "AutoResponseBadAddress";
        public const String ClientAutoResponseNoAnswer = "AutoResponseNoAnswer";
        public const String ClientAutoResponseReject = "AutoResponseReject";
        public const String ClientAutoResponseUnreachable = "AutoResponseUnreach";
        public const String ClientButtonType = "ButtonType";
        public const String ClientChaseOk = "ChaseOk";
        public const String ClientAutoDeselect = "AutoDeselect";
        public const String ClientScaleInitValue = "ScaleInitValue";
        public const String ClientDoubleEnter = "DoubleEnter";
        public const String ClientFormEnterNext = "FormEnterNext";
        public const String ClientDeleteError = "DelError";
        public const String ClientReplaceSelection = "ReplaceSel";
        public const String ClientOpenReplaceSelection = "OpenReplaceSel";
        public const String ClientDoubleClickAsOk = "DblClk";
        public const String ClientCentreCodes = "CentreCodes";
        public const String ClientMaxIdleTime = "MaxIdleTime";
        public const String ClientF10OnlyAutomatic = "F10OnlyAutomatic";
        public const String ClientNoEnterTxt = "NoEnterTxt";
        public const String ClientHideCodes = "HideCodes";
        public const String ClientLineHeight = "LineHeight";
        public const String ClientShowPenKeyboard = "ShowPenKeyboard";
        public const String ClientShowChecks = "ShowChecks";
        public const String ClientEditOpenConfirm = "EditOpenConfirm";
        public const String ClientUseClock = "UseClock";
        public const String ClientUseCalendar = "UseCalendar";
        /// <summary>
        /// HIDE, F10, EDITOPEN and STARTOPEN are stored entirely in upper case, unlike the
        /// mixed-case keys around them, and "F10" is also a prefix of the F10OnlyAutomatic value.
        /// </summary>
        public const String ClientHide = "HIDE";
        public const String ClientF10 = "F10";
        public const String ClientEditOpen = "EDITOPEN";
        public const String ClientStartOpen = "STARTOPEN";
        public const String ClientStoreDialNumber = "StoreDialNumber";
        public const String ClientMaxIntroTime = "MaxIntroTime";
        /// <summary>
        /// The stored text is the abbreviated "SecondNumberInAppDlg", so only that form identifies
        /// this entry.
        /// </summary>
        public const String ClientSecondNumberInAppointmentDialog = "SecondNumberInAppDlg";
        public const String ClientPlayUsingDialer = "PlayUsingDialer";
        public const String ClientHideTelephoneNumber = "HideTelnr";
        public const String ClientRecordUsingDialer = "RecordUsingDialer";
        public const String ClientAutoCodeDialResult = "AutoCodeDialResult";
        public const String ClientShowQuotaDialog = "ShowQuotaDialog";
        public const String ClientHandoverType = "HandOverType";

        // Administration settings
        public const String CapiEnabledSetting = "CapiEnabled";
        public const String CawiEnabledSetting = "CawiEnabled";
        public const String CatiEnabledSetting = "CatiEnabled";
        /// <summary>
        /// The stored text spells out "PIInformation" where the member name says "PII", so
        /// searching configuration for the member name will not find this key.
        /// </summary>
        public const String AllPIIInDatabaseEnabledSetting = "AllPIInformationInDatabaseEnabled";
        public const String EmailApiKeySetting = "EmailApiKey";
        public const String DefaultEmailFromAddress = "DefaultEmailFromAddress";
        public const String DefaultEmailReplyToAddress = "DefaultEmailReplyToAddress";

        public const String DomainAccessibilityRestrictionSetting = "DomainAccessibilityRestriction";

        public const String MinPasswordLengthSetting = "MinPasswordLength";
        public const String MinCharsetsInPasswordSetting = "MinCharsetsInPassword";
        public const String PasswordHistoryLengthSetting = "PasswordHistoryLength";
        public const String MaxPasswordAgeSetting = "MaxPasswordAge";
        public const String AgeWarnThresholdSetting = "AgeWarnThreshold";
        public const String EnabledFeaturesSetting = "EnabledFeatures";

        public const String DeploymentUrlSetting = "DeploymentUrl";
        /// <summary>
        /// Like EmailApiKey, ComposerAuthSecret, ComposerSecretKey and DatabaseUserDecryptionKey,
        /// this member holds only the name of an entry; no connection string, secret or key
        /// material is kept in this class.
        /// </summary>
        public const String EventHubConnectionStringSetting = "EventHubConnectionString";
        public const String EventHubNameSetting = "EventHubName";
        // Studio settings
        public const String IsTestDomainSetting = "IsTestDomain";
        public const String LocalStorageAccountSetting = "LocalStorageAccount"; // Only used for local _dev_

        // Shared settings - Shared between Nfield.Interviewing, Nfield.Studio.Web and Nfield.Client
        // Applications web.config files should be adjusted to the same generic indexes
        public const String InterviewingBaseUrl = "InterviewingUrl";
        public const String RedirectorLiveInterviewingBaseUrl = "LiveInterviewingUrl";
        public const String RedirectorTestInterviewingBaseUrl = "TestInterviewingUrl";

        // Nfield.Interviewing settings
        public const String LiveSurveyBackendUrl = "LiveSurveyBackendUrl";
        public const String TestSurveyBackendUrl = "TestSurveyBackendUrl";
        /// <summary>
        /// Composite format template: string.Format(SurveyScriptFragmentsTableName, 42) returns
        /// "SurveyScriptFragments42". Used without formatting, the literal braces stay in the name,
        /// and string.Format with no argument throws FormatException because index 0 has no value.
        /// </summary>
        public const String SurveyScriptFragmentsTableName = "SurveyScriptFragments{0}"; // Partitioning on survey number
        public const String InterviewingMetricsAlertsTableName = "InterviewingMetricsAlerts";
        public const String InterviewingMetricsLogsTableName = "InterviewingMetricsLogs";
        public const String InterviewingMetricsInstrumentationKey = "INTERVIEWING_METRICS_APPINSIGHTS_INSTRUMENTATIONKEY";
        public const String InterviewerInstructionsFileName = "InterviewerInstructions";
        /// <summary>
        /// The cache names from ResumeData to SamplingMethod have no placeholder, unlike the table
        /// templates, and are used as they stand.
        /// </summary>
        public const String ResumeDataCacheName = "ResumeData";
        public const String InterviewStateCacheName = "InterviewState";
        public const String SurveyStateCacheName = "SurveyState";
        public const String SurveyTypeCacheName = "SurveyType";
        public const String SamplingMethodCacheName = "SamplingMethod";
        public const String AzureServiceCdnUrl = "AzureServiceCDNUrl";
        public const String AzureStorageCdnUrl = "AzureStorageCDNUrl";
        public const String SignedDataHandling = "SignedDataHandling";
        /// <summary>
        /// The three APPINSIGHTS values, like the metrics key above, are upper case with
        /// underscores rather than Pascal case, and they must match the stored entry character for
        /// character.
        /// </summary>
        public const String ApplicationInsightsInstrumentationKey = "APPINSIGHTS_INSTRUMENTATIONKEY";
        public const String ApplicationInsightsTelemetryEndpoint =
          "APPINSIGHTS_TELEMETRYENDPOINT";
        public const String ExternalApiApplicationInsightsInstrumentationKey =
          "EXTERNAL_API_APPINSIGHTS_INSTRUMENTATIONKEY";
        public const String NewWorkLogStartDate = "NewWorkLogStartDate";

        public const String WarmUpLive = "WarmUpLive";
        public const String SurveyInactivityThreshold = "SurveyInactivityThreshold";
        public const String ScheduledRecycling = "ScheduledRecycling";
        public const String WarmUpTest = "WarmUpTest";
        
        public const String SurveyCache = "SurveyCache";
        public const String DeploymentName = "DeploymentName";
        public const String ReportingEventQueue = "ReportingEventQueue";
        public const String InterviewingRequestResponseTopicName = "InterviewingRequestResponseTopicName";

        public const String ComposerBaseAddress = "ComposerBaseAddress";
        public const String ComposerAuthenticationSecret = "ComposerAuthSecret";
        public const String ComposerSecretKey = "ComposerSecretKey";
        public const String ComposerClientId = "ComposerClientId";
        public const String ComposerApiBaseAddress = "ComposerApiBaseAddress";
        
        public const String DatabaseUserDecryptionKey = "DatabaseUserDecryptionKey";
        public const String EnableAntiForgeryValidation = "EnableAntiForgeryValidation";
        public const String BlockCreatingCapiBasicSurveysDate = "BlockCreatingCapiBasicSurveysDate";
        public const String BlockCreatingCapiAdvancedSurveysDate = "BlockCreatingCapiAdvancedSurveysDate";
        public const String AzureStorageLogs = "AzureStorageLogs";

        public const String NotAllowedVersions = "NotAllowedVersions";
        // Templates
        public const String DefaultTemplateName = "DefaultTemplate";
        /// <summary>
        /// From here, values are shaped as folder names, file names and container names rather than
        /// keys: "Views/Interview" spans two path segments, and the .rule, .zip and .dll names
        /// carry their extensions.
        /// </summary>
        public const String TemplateScripts = "Scripts";
        public const String TemplateContent = "Content";
        public const String TemplateViews = "Views/Interview";
        public const String TemplateRuleFileName = "template.rule";
        public const String TemplateRules = "Rules";
        /// <summary>
        /// Container-style values such as "templates-compiled", "theme-zip" and "survey-images" are
        /// all lower case with hyphens, unlike the Pascal-case keys beside them.
        /// </summary>
        public const String TemplateCompiledFileContainerName = "templates-compiled";
        public const String CompiledTemplateFileName = "compiledtemplate.zip";
        public const String OnlineCompiledTemplateFileName = "onlinecompiledtemplate.dll";
        public const String TemplateCompiled = "Compiled";
        public const String TemplateThemes = "themes";
        public const String ThemeZips = "Zips";
        public const String ThemeZipFileName = "theme.zip";
        public const String ThemeZipFileContainerName = "theme-zip";
        public const String CapiSurveyDataQueue = "CapiSurveyDataQueue";
        public const String MessageQueueVisibilityTimeout = "MessageQueueVisibilityTimeout"; //Seconds
        public const String TaskRequestQueueManager = "TaskRequestQueueManager";
        public const String TaskRequestQueueCawi = "TaskRequestQueueCawi";
        public const String SurveyInstructionsContainerName = "survey-instructions";
        public const String ImageContainerName = "survey-images";
        public const String SamplingPointImagesContainerName = "samplingpoint-images";

        //Capi
        public const String InterviewContentRoot = "/InterviewContent";
        public const String CapiClientVersionHeader = "CapiClientVersion";
        public const String PreparedDownloadsContainerName = "downloads";
        /// <summary>
        /// Another one-placeholder template: an argument of 7 yields
        /// "CapiInterviewIdMappingTable7".
        /// </summary>
        public const String CapiInterviewIdMappingDataTableNameFormat =
          "CapiInterviewIdMappingTable{0}";

        public const String SurveySamplingPointImagesTableName = "SurveySamplingPointImages";
        public const String ActivityTableName = "activities";
        public const String StagedFileTableName = "stagedfiles";
        public const String SurveyMediaFilesTableName = "SurveyMediaFiles";
        /// <summary>
        /// SurveyParaData{0}, SurveyAuditLogs{0} and InterviewerWork{0} are templates too and need
        /// string.Format before use; the other table names in this block are fixed and used as they
        /// stand.
        /// </summary>
        public const String CapiSurveyParaDataTableNameFormat = "SurveyParaData{0}";
        public const String CapiSurveyDataTableName = "CapiSurveyDataTable";
        public const String SurveyAuditLogsTableNameFormat = "SurveyAuditLogs{0}"; // Partitioned on survey number
        public const String CapiUnexpectedErrorsLog = "CapiUnexpectedErrorsLog";
        public const String DeletedDomainLogsTableName = "DeletedDomainLogs";
        public const String DeletedDomainSurveysTableName = "DeletedDomainSurveys";
        public const String DeletedDomainTemplatesTableName = "DeletedDomainTemplates";
        public const String TemplateFilesTableName = "TemplateFiles";

        public const String CapiInterviewerWorkDataTableNameFormat = "InterviewerWork{0}";

        /// <summary>
        /// Holds the lower-case word "silent", which is shaped as a value rather than like the
        /// setting keys around it.
        /// </summary>
        public const String GlobalRecordingConstant = "silent";

        public const string MaxConcurrentTasks = "MaxConcurrentTasks";
        public const string SubscriptionId = "SubscriptionId";
        /// <summary>
        /// The value follows the upper-case underscore style rather than echoing the member name.
        /// </summary>
        public const string AzureManagementCertificate = "WEBSITE_LOAD_CERTIFICATES";

        public const string EnableMaintenanceMode = "EnableMaintenanceMode";

        public const String IdentityService = "IdentityService";
        public const string BuildVersion = "BuildVersion";

        public const String InterviewingMetricsLimits = "InterviewingMetricsLimits";

        public const String MaxCacheStateSize = "MaxCacheStateSize";

        // Public api
        public const String PublicApiAppId = "PublicApiAppId";
        public const String ActiveDirectoryTenant = "ActiveDirectoryTenant";
        public const String PublicApiPasswordCredential = "PublicApiPasswordCredential";

        public const String ManagerCacheConnection = "ManagerCacheConnection";

        public const String KeyVaultName = "KeyVaultName";

        public const String IsCloudService = "IsCloudService";

        /// <summary>
        /// Holds the same text as LocalStorageAccountSetting, so the two members are
        /// interchangeable in any comparison.
        /// </summary>
        public const String LocalStorageAccount = "LocalStorageAccount";

        public const String RecoveryEnabled = "RecoveryEnabled";
    }

    /// <summary>
    /// Each member is one bit in hexadecimal: SamplingPoints | FieldworkOffices |
    /// SamplingPointTarget is 0x7, and all nine features set at once is 0x1FF (511).
    /// </summary>
    [Flags]
    public enum SurveyFeatures
    {
        None = 0x0,
        SamplingPoints = 0x1,
        FieldworkOffices = 0x2,
        /// <summary>
        /// The enum does not enforce such dependencies: 0x4 alone, or Online without Addresses, is
        /// still a valid value, so the type itself rejects nothing.
        /// </summary>
        SamplingPointTarget = 0x4, // requires fieldwork offices enabled
        WorkPackages = 0x8,
        QuotaSelection = 0x10,
        Addresses = 0x20,
        Online = 0x40, // requires addresses enabled
        BasicAssignments = 0x80,
        /// <summary>
        /// Highest bit in use, 0x100 (256); the next free bit is 0x200.
        /// </summary>
        Cati = 0x100,
    }
}
