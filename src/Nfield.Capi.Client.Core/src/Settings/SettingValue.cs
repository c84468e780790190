/*
 * Fixed setting values as compile-time constants: regional server base addresses, app repository
 * and version file addresses, logging level names, sync level values with their display words, and
 * secret names. The server addresses all end in a slash, so relative paths can be appended
 * directly. Constant values are copied into callers at compile time.
 */
namespace Nfield.Capi.Client.Core.Settings
{
    public static class SettingValue
    {
        public const string ServerAmerica = @"https://americas.survey-server.example/";
        public const string ServerAsia = @"https://asia.survey-server.example/";
        public const string ServerEurope = @"https://europe.survey-server.example/";
        public const string ServerChina = @"https://china.survey-server-cn.example/";

        /// <summary>
        /// Passed by ChinaLatestAppVersionInfoGetter as its repository page, so it becomes that
        /// getter's download link.
        /// </summary>
        public const string ChinaAppRepository = @"https://app.survey-server-cn.example/";
        public const string ChinaAppLastVersionInfo = @"https://distribution.survey-server-cn.example/apkdownloads/latestVersion.txt";
        
        public const string GlobalAppRepository = @"https://play.google.com/store/apps/details?id=com.torderia.capi.client&hl=en&gl=US";
        
        public const string LoggingDebug = "debug";
        public const string LoggingInformation = "information";
        public const string LoggingError = "error";

        /// <summary>
        /// The stored values high, medium and low pair with the display words below by matching
        /// name prefixes, for example SyncPerformance "high" with SyncPerformanceBareWord
        /// "Performance".
        /// </summary>
        public const string SyncPerformance = "high";
        public const string SyncStandard = "medium";
        public const string SyncBasic = "low";

        public const string SyncPerformanceBareWord = "Performance";
        public const string SyncStandardBareWord = "Standard";
        public const string SyncBasicBareWord = "Basic";

        /// <summary>
        /// These hold names used for lookup, not the secret values themselves.
        /// </summary>
        public const string AppCenterProdSecretName = "CapiAppCenterProd";
        public const string AppCenterDevSecretName = "CapiAppCenterDev";
    }
}
