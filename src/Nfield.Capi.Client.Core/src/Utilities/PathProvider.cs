/*
 * Builds every file and folder path the client uses, all under the external storage root taken at
 * construction. Folders directly under the root are resolved once, cached in backing fields, and
 * created on first read through GetPathInRoot. Template and theme paths are built from domain id
 * and upper-cased names under TemplateContents. Some getters and methods create their folder on
 * every call, while others only combine strings and leave creation to the caller. The object is
 * remotable and given an unlimited lease.
 */
using System;
using System.Globalization;
using System.IO;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Utilities
{
    public class PathProvider : MarshalByRefObject, IPathProvider
    {
        private readonly string _rootPath;
        /// <summary>
        /// Each of these backing fields caches a folder path on first read. Null means not yet
        /// resolved, and resolving it also creates the folder.
        /// </summary>
        private string _tempPath;
        private string _capturedMediaPath;
        private string _vaultPath;
        private string _surveyImagesPath;
        private string _surveyInstructionsPath;
        private string _samplingPointImagesPath;
        private string _defaultTemplateDllFile;

        private string _defaultTemplatePath;
        private string _defaultContentPath;
        private string _defaultScripsPath;
        private string _templateRootPath;
        private string _logsPath;
        private string _unexpectedErrorsLogPath;


        private readonly ILogger _log;
        private readonly IFeatureToggleService _featureToggleService;
        private readonly string _publicImagesPath;

        public PathProvider(IFeatureToggleService featureToggleService,
            ILogger log, IEnvironmentInfo environmentInfo, IEnvironmentFuncs environmentFuncs)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(featureToggleService, nameof(featureToggleService));
            Ensure.ArgumentNotNull(environmentInfo, nameof(environmentInfo));
            Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));

            _featureToggleService = featureToggleService;
            _log = log.ForContext(GetType());

            // Fixed at construction, and every lazily built path below is combined onto it. A null
            // root makes Path.Combine throw on first use.
            _rootPath = environmentInfo.ExternalStoragePath;
            _publicImagesPath = environmentInfo.PublicImagesFolder;
            // Only the public images folder is handed to InitPath; what that does is left to
            // environmentFuncs.
            environmentFuncs.InitPath(environmentInfo.PublicImagesFolder);
        }

        public string RootPath { get { return _rootPath; } }

        public string TemporaryPublicImageFilePath
        {
            get
            {
                // A fixed file name under the public images folder, rebuilt on each read with no
                // folder creation, so every capture gets the same path.
                return Path.Combine(_publicImagesPath, "capture.jpg");
            }
        }

        public string TempPath
        {
            get
            {
                // Built and cached on first read, when the folder is also created. Later reads
                // return the cached string without checking the folder again.
                return _tempPath ?? (_tempPath = GetPathInRoot("temp"));
            }
        }

        public string CapturedMediaPath
        {
            get
            {
                return _capturedMediaPath ?? (_capturedMediaPath = GetPathInRoot("capture"));
            }
        }

        public string VaultPath
        {
            get
            {
                return _vaultPath ?? (_vaultPath = GetPathInRoot("vault"));
            }
        }

        public string LogsPath
        {
            get
            {
                return _logsPath ?? (_logsPath = GetPathInRoot("logs"));
            }
        }

        public string UnexpectedErrorsLogPath
        {
            get
            {
                return _unexpectedErrorsLogPath ?? (_unexpectedErrorsLogPath = GetPathInRoot("unexpected-errors-log"));
            }
        }

        public string SurveyImagesPath
        {
            get
            {
                return _surveyImagesPath ?? (_surveyImagesPath = GetPathInRoot("survey-images"));
            }
        }

        public string SurveyInstructionsPath
        {
            get
            {
                return _surveyInstructionsPath ?? (_surveyInstructionsPath = GetPathInRoot("survey-instructions"));
            }
        }

        public string SamplingPointImagesPath
        {
            get
            {
                return _samplingPointImagesPath ?? (_samplingPointImagesPath = GetPathInRoot("samplingpoint-images"));
            }
        }

        public string DefaultTemplatePath
        {
            get
            {
                return _defaultTemplatePath ?? (_defaultTemplatePath = GetPathInRoot("DefaultTemplate"));
            }
        }

        public string DefaultTemplateDllFile
        {
            get
            {
                // Names a file, not a folder: only the DefaultTemplate folder is created, and the
                // result is root/DefaultTemplate/DefaultTemplate.dll.
                return _defaultTemplateDllFile ?? (_defaultTemplateDllFile = GetDefaultTemplatePath("DefaultTemplate.dll"));
            }
        }

        public string DefaultContentPath
        {
            get
            {
                // The Content and Scripts subfolders under DefaultTemplate are combined but never
                // created here.
                return _defaultContentPath ?? (_defaultContentPath = GetDefaultTemplatePath("Content"));
            }
        }

        public string DefaultScriptsPath
        {
            get
            {
                return _defaultScripsPath ?? (_defaultScripsPath = GetDefaultTemplatePath("Scripts"));
            }
        }

        public string NancyRootPath
        {
            get
            {
                // Not cached, so the existence check runs on every read.
                var path = Path.Combine(RootPath, "NancyRootPath");
                EnsureFolderExists(path);
                return path;
            }
        }

        public string TemplateDllFileName(string templateName)
        {
            // Leading underscore plus the upper-cased name, so "survey" gives "_SURVEY.dll". A
            // null name gives "_.dll".
            return FormattableString.Invariant($"_{templateName?.ToUpper(CultureInfo.InvariantCulture)}.dll");
        }

        public string TemplateDllFilePath(string domainId, string templateName)
        {
            _log.WithCustomProperty("templateName", templateName).Debug("Get Template Dll FilePath");
            var templateDllFileName = TemplateDllFileName(templateName);
            // TemplatePath validates both ids. For domain d1 and template Survey this gives
            // TemplateContents/d1/Templates/SURVEY/_SURVEY.dll under the root.
            return Path.Combine(TemplatePath(domainId, templateName), templateDllFileName);
        }

        public string TemplateNamespace(string domainId, string templateName)
        {
            Ensure.ArgumentNotNull(domainId, nameof(domainId));
            Ensure.ArgumentNotNull(templateName, nameof(templateName));
            // Hyphens in the domain id become underscores. For example, domain "ab-cd" with
            // template "t1" gives "_ab_cd_T1".
            return string.Format(CultureInfo.InvariantCulture, "_{0}_{1}", domainId.ReplaceOrdinal("-", "_"), templateName.ToUpperInvariant());
        }

        public string TemplateContentPath(string domainId, string templateName)
        {
            _log.WithCustomProperty("templateName", templateName).Debug("Get Template Content Path");
            // Content and scripts share one folder: this method and TemplateScriptsPath both
            // return TemplatePath unchanged and differ only in the log message.
            return TemplatePath(domainId, templateName);
        }

        public string TemplateThemesRootPath(string domainId, string templateName)
        {
            return Path.Combine(TemplateContentPath(domainId, templateName), "themes");
        }

        public string TemplateDomainRootPath(string domainId)
        {
            // Unlike TemplatePath, domainId is not validated here and the folder is not created.
            return Path.Combine(TemplatesRootPath, domainId, "Templates");
        }

        public string TemplateScriptsPath(string domainId, string templateName)
        {
            _log.WithCustomProperty("templateName", templateName).Debug("Get Template Scripts Path");
            return TemplatePath(domainId, templateName);
        }

        public string ThemeContentPath(string domainId, string templateName, string themeName)
        {
            _log.WithCustomProperty("templateName", templateName).WithCustomProperty("themeName", themeName).Debug("Get Theme Content Path");
            return ThemePath(domainId, templateName, themeName);
        }

        public string ThemeScriptsPath(string domainId, string templateName, string themeName)
        {
            _log.WithCustomProperty("templateName", templateName).WithCustomProperty("themeName", themeName).Debug("Get Theme Scripts Path");
            // Like ThemeContentPath, this returns ThemePath unchanged, so theme content and
            // scripts share a folder.
            return ThemePath(domainId, templateName, themeName);
        }

        public string ConvertInterviewContentPathToUrl(string path)
        {
            Ensure.ArgumentNotNull(path, nameof(path));
            // Swaps the root prefix for the URL base. With root "/ext", "/ext/TemplateContents/x"
            // becomes "/InterviewContent/TemplateContents/x".
            return path.ReplaceOrdinal(RootPath, "/InterviewContent");
        }

        public string DownloadMediaZipPath(string surveyId, int chunk)
        {
            // For example, survey "s1" with chunk 3 gives TempPath/s1.3.zip.
            return Path.Combine(TempPath, string.Format(CultureInfo.InvariantCulture, "{0}.{1}.zip", surveyId, chunk));
        }

        public string DownloadMediaFilesTempPath
        {
            get
            {
                // A survey-images folder under temp, separate from SurveyImagesPath, which sits
                // directly under the root. It is created on every read.
                var path = Path.Combine(TempPath, "survey-images");
                EnsureFolderExists(path);
                return path;
            }
        }

        public string InterviewTempDataPath
        {
            get
            {
                var path = Path.Combine(TempPath, "interviewtempdata");
                EnsureFolderExists(path);
                return path;
            }
        }

        public string DownloadMediaTempPath(string surveyId)
        {
            // Creates the per-survey folder on each call, so callers always receive an existing
            // directory.
            var path = Path.Combine(DownloadMediaFilesTempPath, surveyId);
            EnsureFolderExists(path);
            return path;
        }

        public string DownloadMediaTempPath(string surveyId, string fileName)
        {
            // Only the folder is ensured; the file itself is not created.
            return Path.Combine(DownloadMediaTempPath(surveyId), fileName);
        }

        public string DownloadSamplingPointImageZipPath(string surveyId, int chunk)
        {
            // For example, survey "s1" with chunk 3 gives TempPath/s1_SamplingPointImages.3.zip.
            return Path.Combine(TempPath, string.Format(CultureInfo.InvariantCulture, "{0}_SamplingPointImages.{1}.zip", surveyId, chunk));
        }

        public string PathForDomainVaultFolder(string domainId)
        {
            Ensure.ArgumentNotNullOrEmptyString(domainId, nameof(domainId));
            // Only validates and combines; the folder is not created. PathForSurveyVaultFolder
            // creates both levels.
            return Path.Combine(VaultPath, domainId);
        }

        public string PathForSurveyVaultFolder(string domainId, string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(domainId, nameof(domainId));
            Ensure.ArgumentNotNullOrEmptyString(surveyId, nameof(surveyId));
            var domainPath = PathForDomainVaultFolder(domainId);
            EnsureFolderExists(domainPath);
            var surveyPath = Path.Combine(domainPath, surveyId);
            EnsureFolderExists(surveyPath);
            return surveyPath;
        }

        public string PathForDomainLogs(string domainId)
        {
            Ensure.ArgumentNotNullOrEmptyString(domainId, nameof(domainId));
            // Combined but not created; the same applies to PathForDomainUnexpectedErrorsLog.
            return Path.Combine(LogsPath, domainId);
        }

        public string PathForDomainUnexpectedErrorsLog(string domainId)
        {
            Ensure.ArgumentNotNullOrEmptyString(domainId, nameof(domainId));
            return Path.Combine(UnexpectedErrorsLogPath, domainId);
        }

        public string GetDomainInterviewTempDataPath(string domainId)
        {
            
            // The one-argument form never creates the folder.
            return GetDomainInterviewTempDataPath(domainId, false);
        }

        public string GetDomainInterviewTempDataPath(string domainId,bool createFolder)
        {
            var directoryPath= Path.Combine(InterviewTempDataPath, domainId);
            if (createFolder)
            {
                EnsureFolderExists(directoryPath);
            }
            return directoryPath;
        }


        public string GetPathForCapturedMediaFile(string surveyId, string interviewId, string questionId, string extension)
        {
            var directoryPath = GetPathForCapturedMediaFolder(surveyId);

            // Creates the survey folder directly instead of through EnsureFolderExists, so an
            // override of that method does not affect this call.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // For example, interview "i1", question "q2" and extension "jpg" give "i1_q2.jpg". An
            // empty extension drops the dot.
            var fileName = string.IsNullOrEmpty(extension)
                ? string.Format(CultureInfo.InvariantCulture, "{0}_{1}", interviewId, questionId)
                : string.Format(CultureInfo.InvariantCulture, "{0}_{1}.{2}", interviewId, questionId, extension);
            return Path.Combine(directoryPath, fileName);
        }

        public string GetPathForCapturedMediaFolder(string surveyId)
        {
            // Returns the folder without creating it, although CapturedMediaPath itself is created
            // on first read.
            return Path.Combine(this.CapturedMediaPath, surveyId);
        }

        public string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Derived classes can override this. Every creating path above goes through it except
        /// GetPathForCapturedMediaFile. Directory.CreateDirectory also creates any missing parent
        /// folders.
        /// </summary>
        protected virtual void EnsureFolderExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        string GetDefaultTemplatePath(string path)
        {
            _log.WithCustomProperty("DefaultTemplatePath", path).Debug("Get Default Template Path");
            // Runs GetPathInRoot on every call, so the DefaultTemplate folder is checked each
            // time. The calling properties cache the result.
            var pathInRoot = GetPathInRoot("DefaultTemplate");
            return Path.Combine(pathInRoot, path);
        }

        private string GetPathInRoot(string path)
        {
            _log.WithCustomProperty("PathInRoot", path).Debug("Get Path in root");
            var pathInRoot = Path.Combine(RootPath, path);
            EnsureFolderExists(pathInRoot);
            return pathInRoot;
        }

        string TemplatePath(string domainId, string templateName)
        {
            Ensure.ArgumentNotNullOrEmptyString(domainId, "domainId");
            Ensure.ArgumentNotNull(templateName, nameof(templateName));
            // Upper-casing means "Survey" and "survey" resolve to the same folder.
            return Path.Combine(TemplatesRootPath, domainId, "Templates", templateName.ToUpperInvariant());
        }

        string TemplatesRootPath
        {
            get
            {
                // Cached like the root folders; the TemplateContents folder is created on first
                // read.
                return _templateRootPath ?? (_templateRootPath = GetPathInRoot("TemplateContents"));
            }
        }

        string ThemePath(string domainId, string templateName, string themeName)
        {
            Ensure.ArgumentNotNull(themeName, nameof(themeName));
            // For example, theme "dark" under template Survey gives
            // .../Templates/SURVEY/themes/DARK.
            return Path.Combine(TemplatePath(domainId, templateName), "themes", themeName.ToUpperInvariant());
        }

        /// <summary>
        /// A null lease means a remoting proxy to this object does not expire after the default
        /// lifetime.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
