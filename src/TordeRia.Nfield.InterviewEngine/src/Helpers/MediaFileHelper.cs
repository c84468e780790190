using System;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.Helpers
{
    [Binding(typeof(IMediaFileHelper), Behavior = BindingBehavior.Singleton)]
    internal class MediaFileHelper : IMediaFileHelper
    {
        private const string ImageContainerName = "survey-images";

        private readonly IEngineOptions _engineOptions;

        public MediaFileHelper(IEngineOptions engineOptions)
        {
            _engineOptions = engineOptions;
        }

        public string ResolveFileUrl(ISurvey survey, string fileName)
        {
            // Text after the first '#' is kept as a fragment and re-appended unchanged. For
            // example "a.mp4#t=5" resolves "a.mp4" and then adds "#t=5".
            var parts = fileName.Split('#');

            var baseUrl = ResolveBaseFileUrlAsync(survey, parts[0]);

            if (parts.Length > 1)
            {
                baseUrl += "#" + parts.Skip(1).Aggregate((x, y) => x + "#" + y);
            }

            return baseUrl;
        }

        public string ResolveImageUrl(ISurvey survey, string fileName)
        {
            return ResolveBaseFileUrlAsync(survey, fileName);
        }

        private string ResolveBaseFileUrlAsync(ISurvey survey, string fileName)
        {
            string resolvedUrl;

            // For offline surveys resolve images from local folder
            if (IsOnline(survey.ETag) && !String.IsNullOrEmpty(survey.DomainId))
            {
                // File names match case-insensitively. With duplicates, the first link wins.
                var link =
                    survey.MediaFileLinks.FirstOrDefault(
                        f => StringComparer.OrdinalIgnoreCase.Equals(f.FileName, fileName));
                if (link != null)
                {
                    // Make an URI from the link and strip of domain and query string
                    var uri = new Uri(link.Uri);
                    // Only the last path segment and the query are kept, so ".../x/img.png?sv=1"
                    // becomes "img.png?sv=1".
                    var uriWithoutDomain = FormattableString.Invariant($"{uri.Segments[uri.Segments.Length - 1]}{uri.Query}");

                    // Children of a grid is considered the same survey, i.e. image is stored and 
                    // can be retrieved from the parent survey.
                    var surveyId = survey.ParentSurveyId ?? survey.Id;

                    // Gives {cdn}/survey-images/{domain}/{survey}/img.png?sv=1.
                    var fullUrl = FormattableString.Invariant($"{_engineOptions.AzureStorageCdnUrl}/{ImageContainerName}/{survey.DomainId}/{surveyId}/{uriWithoutDomain}");

                    return fullUrl;
                }

                // Not found, use fallback and hope for the best
                return FormattableString.Invariant($"/{fileName}");
            }

            // Must be a preview case
            resolvedUrl = FormattableString.Invariant($"{survey.Id}/{fileName}");

            return resolvedUrl;
        }

        /// <summary>
        /// Only a positive ETag counts as online. Zero or negative takes the preview path.
        /// </summary>
        private static bool IsOnline(long etag)
        {
            return etag > 0;
        }
    }
}
