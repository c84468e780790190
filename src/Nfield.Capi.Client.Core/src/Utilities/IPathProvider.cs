/*
 * Contract for the file system locations the client uses. It exposes fixed roots for temp files,
 * captured media, vault, logs, survey images and instructions, sampling point images, default
 * template content and the Nancy root. It also has builders that derive paths per domain,
 * template, theme, survey, download chunk or captured question. Domain-scoped members take the
 * domain id first, then the template name, then the theme name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IPathProvider
    {
        string RootPath { get; }

        string TemporaryPublicImageFilePath { get; }

        string TempPath { get; }

        string CapturedMediaPath { get; }

        string VaultPath { get; }

        string LogsPath { get; }

        string PathForDomainLogs(string domainId);

        string UnexpectedErrorsLogPath { get; }

        string PathForDomainUnexpectedErrorsLog(string domainId);
        
        string SurveyImagesPath { get; }

        string SurveyInstructionsPath { get; }

        string SamplingPointImagesPath { get; }

        string DefaultTemplateDllFile { get; }

        string DefaultContentPath { get; }

        string DefaultScriptsPath { get; }


        string NancyRootPath { get; }

        string TemplateNamespace(string domainId, string templateName);


        string TemplateDllFilePath(string domainId, string templateName);

        string TemplateContentPath(string domainId, string templateName);

        string TemplateThemesRootPath(string domainId, string templateName);

        string TemplateDomainRootPath(string domainId);

        string TemplateScriptsPath(string domainId, string templateName);

        string ThemeContentPath(string domainId, string templateName, string themeName);

        string ThemeScriptsPath(string domainId, string templateName, string themeName);

        [SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
        string ConvertInterviewContentPathToUrl(string path);



        /// <summary>
        /// The chunk number separates the zip parts of one survey's media download;
        /// DownloadSamplingPointImageZipPath uses it the same way.
        /// </summary>
        string DownloadMediaZipPath(string surveyId, int chunk);

        string DownloadMediaFilesTempPath { get; }
        string InterviewTempDataPath { get; }

        string DownloadMediaTempPath(string surveyId);

        string DownloadMediaTempPath(string surveyId, string fileName);

        string DownloadSamplingPointImageZipPath(string surveyId, int chunk);

        /// <summary>
        /// A captured media path combines survey, interview and question ids with an extension, for
        /// example FileExtensions.DefaultCaptureExtension.
        /// </summary>
        string GetPathForCapturedMediaFile(string surveyId, string interviewId, string questionId, string extension);


        /// <summary>
        /// One overload takes createFolder explicitly; the other takes only the domain id.
        /// </summary>
        string GetDomainInterviewTempDataPath(string domainId, bool createFolder); 

        string GetDomainInterviewTempDataPath(string domainId); 

        string PathForDomainVaultFolder(string domainId);

        string PathForSurveyVaultFolder(string domainId, string surveyId);

        string GetPathForCapturedMediaFolder(string surveyId);

        string GetDirectoryName(string path);
    }
}
