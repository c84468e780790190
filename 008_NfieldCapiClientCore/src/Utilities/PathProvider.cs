/*
 * Builds the file-system layout under the root that a derived class supplies through GetRootPath.
 * This covers fixed folders, per-domain template and theme folders, vault, log, temp and
 * captured-media paths, and URL forms of paths. Most root-level folders are computed once, created
 * through EnsureFolderExists on first access and then cached in a field. The temp subfolders and
 * NancyRootPath re-check their folder on every read. Per-domain and per-survey helpers combine
 * these cached roots with ids and create only some of the folders they name.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using TordeRia.Logging;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Core.Utilities
{
    public abstract class PathProvider : MarshalByRefObject, IPathProvider
    {
		/// <summary>
		/// Caches for the lazily built paths; null means the path has not been computed yet.
		/// </summary>
		private string _rootPath;
		private string _tempPath;
		private string _capturedMediaPath;
        private string _vaultPath;
        private string _surveyImagesPath;
		private string _surveyInstructionsPath;
        private string _samplingPointImagesPath;
		private string _defaultTemplateDllFile;
    	private string _defaultContentPath;
		private string _defaultScripsPath;
		private string _templateRootPath;
		private string _logsPath;
		private string _unexpectedErrorsLogPath;
        private readonly ILogger _log;

        protected PathProvider(ILogger log)
		{
			Ensure.ArgumentNotNull (log, "log");
			// ForContext with the runtime type tags log events with the concrete subclass rather
			// than PathProvider.
			_log = log.ForContext(GetType());
		}

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        protected abstract string GetRootPath();
		
		public string RootPath
		{
			// GetRootPath is called until it returns non-null. Every root-based path below is
			// combined with this cached value.
			get { return _rootPath ?? (_rootPath = GetRootPath()); }
		}

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        protected abstract string GetPublicImagesPath();
        public string TemporaryPublicImageFilePath {
            get {
                // Neither cached nor created here; the derived class decides where the public
                // images folder is.
                return Path.Combine(GetPublicImagesPath(), "capture.jpg");
            }
        }
		
		public string TempPath
		{
			// The first read creates <root>/temp. Later reads return the cached string without
			// touching the disk, so a folder deleted afterwards is not recreated by this property.
			get { return _tempPath ?? (_tempPath = GetPathInRoot("temp")); }
		}

		public string CapturedMediaPath {
			get { return _capturedMediaPath ?? (_capturedMediaPath = GetPathInRoot("capture")); }
		}

        public string VaultPath {
			get { return _vaultPath ?? (_vaultPath = GetPathInRoot("vault")); }
		}

		public string LogsPath 
            {
                get { return _logsPath ?? (_logsPath = GetPathInRoot("logs")); }
            }
		
		public string UnexpectedErrorsLogPath
            {
                get { return _unexpectedErrorsLogPath ?? (_unexpectedErrorsLogPath = GetPathInRoot("unexpected-errors-log")); }
            }
		
		public string SurveyImagesPath {
			get { return _surveyImagesPath ?? (_surveyImagesPath = GetPathInRoot("survey-images")); }
		}
		
		public string SurveyInstructionsPath {
			get { return _surveyInstructionsPath ?? (_surveyInstructionsPath = GetPathInRoot("survey-instructions")); }
		}
		
        public string SamplingPointImagesPath {
            get { return _samplingPointImagesPath ?? (_samplingPointImagesPath = GetPathInRoot("samplingpoint-images")); }
        }
		
		public string DefaultTemplateDllFile
		{
			// Gives <root>/DefaultTemplate/DefaultTemplate.dll. Only the DefaultTemplate folder is
			// created, not this entry.
			get { return _defaultTemplateDllFile ?? (_defaultTemplateDllFile = GetDefaultTemplatePath("DefaultTemplate.dll")); }
		}

		public string DefaultContentPath
		{
            get { return _defaultContentPath ?? (_defaultContentPath = GetDefaultTemplatePath("Content")); }
		}

		public string DefaultScriptsPath
		{
			get { return _defaultScripsPath ?? (_defaultScripsPath = GetDefaultTemplatePath("Scripts")); }
		}

		public string DefaultTemplateRuleFile
		{
			// Appends ".rule" to the full dll path, giving DefaultTemplate.dll.rule in the same
			// folder.
			get { return RuleFileName(DefaultTemplateDllFile); }
		}

		public string NancyRootPath
		{
			get
			{
				// Not cached, so the folder is combined and checked on every read.
				var path = Path.Combine(RootPath, "NancyRootPath");
				EnsureFolderExists(path);
				return path;
			}
		}

		public string TemplateDllFileName(string domainId, string templateName)
		{
			return string.Format (CultureInfo.InvariantCulture, "{0}.dll", TemplateNamespace (domainId, templateName));
		}

        public string TemplateDllFilePath(string domainId, string templateName)
        {
            _log.WithCustomProperty("TemplateName", templateName).Debug("Get Template Dll FilePath");
            return Path.Combine(TemplatePath(domainId, templateName), TemplateDllFileName(domainId, templateName));
        }

		public string TemplateNamespace(string domainId, string templateName)
		{
			Ensure.ArgumentNotNull (domainId, "domainId");
			Ensure.ArgumentNotNull (templateName, "templateName");

			// Hyphens become underscores and the template name is upper-cased. Domain "ab-cd" with
			// template "Main" gives "_ab_cd_MAIN", and the dll name becomes "_ab_cd_MAIN.dll".
			return string.Format(CultureInfo.InvariantCulture, "_{0}_{1}", domainId.Replace("-", "_"),
				templateName.ToUpperInvariant());
		}

		public string TemplateContentPath(string domainId, string templateName)
		{
			_log.WithCustomProperty ("TemplateName", templateName).Debug("Get Template Content Path");
            // Content and scripts share one folder,
            // <root>/TemplateContents/<domain>/Templates/<TEMPLATE>; only the log message differs.
            return TemplatePath(domainId, templateName);
		}

		public string TemplateThemesRootPath(string domainId, string templateName)
		{
			return Path.Combine(TemplateContentPath(domainId, templateName), "themes");
		}

		public string TemplateDomainRootPath(string domainId)
		{
			// Same prefix as TemplatePath without the template part. It has no argument checks and
			// creates nothing.
			return Path.Combine(TemplatesRootPath, domainId, "Templates");
		}

		public string TemplateScriptsPath(string domainId, string templateName)
		{
			_log.WithCustomProperty ("TemplateName", templateName).Debug("Get Template Scripts Path");
			return TemplatePath(domainId, templateName);
		}

		public string ThemeContentPath(string domainId, string templateName, string themeName)
		{
			_log
				.WithCustomProperty ("TemplateName", templateName)
				.WithCustomProperty ("ThemeName", themeName)
				.Debug("Get Theme Content Path");
			// Theme content and scripts share <template folder>/themes/<THEME>, with the theme
			// name upper-cased.
			return ThemePath(domainId, templateName, themeName);
		}

		public string ThemeScriptsPath(string domainId, string templateName, string themeName)
		{
			_log
				.WithCustomProperty("TemplateName", templateName)
				.WithCustomProperty ("ThemeName", themeName)
				.Debug("Get Theme Scripts Path");
            return ThemePath(domainId, templateName, themeName);
		}

		public string ConvertInterviewContentPathToUrl(string path)
        {
            Ensure.ArgumentNotNull(path, "path");
			// Plain text replacement of every occurrence of the cached root with
			// "/InterviewContent". The rest of the path, separators included, is kept as is.
			return path.Replace(RootPath, "/InterviewContent");
        }

        public string ConvertToFileUrl(string filePath)
        {
			return string.Format(CultureInfo.InvariantCulture, "file://{0}", filePath);
        }

        public string TemplateRuleFilePath(string domainId, string templateName) {
			// Example: domain "d1" and template "main" give
			// .../TemplateContents/d1/Templates/MAIN.rule, a file beside the template folder
			// rather than inside it.
			return RuleFileName(TemplateContentPath(domainId, templateName));
        }
		
		public string DownloadMediaZipPath (string surveyId, int chunk)
		{
			// Example: survey "s1" and chunk 3 give <root>/temp/s1.3.zip.
			return Path.Combine(TempPath, string.Format(CultureInfo.InvariantCulture, "{0}.{1}.zip", surveyId, chunk));
		}
		
		public string DownloadMediaFilesTempPath 
		{ 
			get 
			{
				// This sits under temp, unlike SurveyImagesPath, which sits directly under the
				// root.
				string path = Path.Combine(TempPath, "survey-images");				
				EnsureFolderExists(path);
    			return path;
			}
		}
		
		public string InterviewTempDataPath 
		{ 
			get 
			{
				string path = Path.Combine(TempPath, "interviewtempdata");
				EnsureFolderExists(path);
				return path;
			}
		}
		
		public string DownloadMediaTempPath (string surveyId)
		{
			// Created on every call, so the file overload below also creates the survey folder.
			var downloadPath = Path.Combine(DownloadMediaFilesTempPath, surveyId);
			EnsureFolderExists(downloadPath);
			return downloadPath;
		}
		
		public string DownloadMediaTempPath (string surveyId, string fileName)
		{
			return Path.Combine(DownloadMediaTempPath(surveyId), fileName);
		}
		
        public string DownloadSamplingPointImageZipPath (string surveyId, int chunk)
        {
            return Path.Combine(TempPath, string.Format(CultureInfo.InvariantCulture, "{0}_SamplingPointImages.{1}.zip", surveyId, chunk));
        }
		
		public string PathForDomainVaultFolder (string domainId)
		{
			Ensure.ArgumentNotNullOrEmptyString(domainId, "domainId");			

			// This does not create the folder, unlike PathForSurveyVaultFolder, which creates both
			// the domain and survey folders.
			return Path.Combine(VaultPath, domainId);
		}
		
		public string PathForSurveyVaultFolder (string domainId, string surveyId)
		{
			Ensure.ArgumentNotNullOrEmptyString(domainId, "domainId");
			Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");			

			string domainPath = PathForDomainVaultFolder(domainId);
			EnsureFolderExists(domainPath);

			string surveyVault = Path.Combine(domainPath, surveyId);
			EnsureFolderExists(surveyVault);
			return surveyVault;
		}

		public string PathForDomainLogs (string domainId)
		{
			Ensure.ArgumentNotNullOrEmptyString(domainId, "domainId");

			return Path.Combine(LogsPath, domainId);
		}

		public string PathForDomainUnexpectedErrorsLog (string domainId)
		{
			Ensure.ArgumentNotNullOrEmptyString(domainId, "domainId");

            return Path.Combine(UnexpectedErrorsLogPath, domainId);
		}

        public string GetDomainInterviewTempDataPath(string domainId)
        {
            return GetDomainInterviewTempDataPath(domainId, false);
        }

        public string GetDomainInterviewTempDataPath(string domainId, bool createFolder)
        {
            // The shared interviewtempdata folder is always created by InterviewTempDataPath. The
            // domain subfolder is created only when createFolder is true, and the one-argument
            // overload passes false.
            string domainPath = Path.Combine(InterviewTempDataPath, domainId);
            if (createFolder)
            {
                EnsureFolderExists(domainPath);
            }
            return domainPath;
        }

		public string GetPathForCapturedMediaFile(string surveyId, string interviewId, string questionId, string extension)
		{
			string folderPath = GetPathForCapturedMediaFolder(surveyId);
			// Uses Directory directly rather than the overridable EnsureFolderExists, so an
			// override of that method does not apply here.
			if (!Directory.Exists(folderPath))
				Directory.CreateDirectory(folderPath);

			// Example: interview "i1", question "q2" and extension "jpg" give "i1_q2.jpg". A null
			// or empty extension gives "i1_q2" with no dot.
			var fileName = string.IsNullOrEmpty(extension) ? string.Format(CultureInfo.InvariantCulture, "{0}_{1}", interviewId, questionId) :
				string.Format(CultureInfo.InvariantCulture, "{0}_{1}.{2}", interviewId, questionId, extension);

			return Path.Combine(folderPath, fileName);
		}

		public string GetPathForCapturedMediaFolder(string surveyId)
		{
			return Path.Combine(CapturedMediaPath, surveyId);
		}

		public string GetDirectoryName(string path)
		{
			return Path.GetDirectoryName(path);
		}

		private static string RuleFileName(string templateName)
		{
            return string.Format(CultureInfo.InvariantCulture, "{0}.rule", templateName);
		}

		/// <summary>
		/// Virtual, so a derived class can replace folder creation for the cached root paths and
		/// the temp, vault and Nancy folders.
		/// </summary>
		protected virtual void EnsureFolderExists(string path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		private string GetDefaultTemplatePath(string path)
		{
			_log.WithCustomProperty ("DefaultTemplatePath", path).Debug("Get Default Template Path");
			// Only <root>/DefaultTemplate is created; the appended part may name a file.
			return Path.Combine (GetPathInRoot ("DefaultTemplate"), path);
		}

		private string GetPathInRoot(string path)
		{
			_log.WithCustomProperty ("PathInRoot", path).Debug("Get Path in root");
			string fullPath = Path.Combine(RootPath, path);
			EnsureFolderExists(fullPath);
			return fullPath;
		}

		private string TemplatePath(string domainId, string templateName)
        {
			Ensure.ArgumentNotNullOrEmptyString(domainId, "domainId");
			Ensure.ArgumentNotNull (templateName, "templateName");

            // Throws for a null or empty domain id or a null template name. The template name is
            // upper-cased, so the folder does not depend on the caller's casing.
            return Path.Combine(TemplatesRootPath, domainId, "Templates", templateName.ToUpperInvariant());
        }

        private string TemplatesRootPath
        {
			// Cached like the public root paths; the first read creates <root>/TemplateContents.
			get { return _templateRootPath ?? (_templateRootPath = GetPathInRoot("TemplateContents")); }
        }

        private string ThemePath(string domainId, string templateName, string themeName)
        {
			Ensure.ArgumentNotNull (themeName, "themeName");

            return Path.Combine(TemplatePath(domainId, templateName), "themes", themeName.ToUpperInvariant());
        }

		[SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
		public override object InitializeLifetimeService()
		{
			// In .NET remoting, a null lifetime service means no lease limits the object, so
			// remote proxies to it do not expire.
			return null;
		}
    }
}
