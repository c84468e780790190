/*
 * Serializable exception for a failed download, with the usual constructors plus one that takes a
 * type and a survey id.
 */
using System;
using System.Runtime.Serialization;

namespace Nfield.Capi.Client.Core.Communication
{
    [Serializable]
    public class DownloadFailedException : Exception
    {
        public DownloadFailedException()
        {
        }

        public DownloadFailedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Builds the message culture-invariantly: type "Survey" and id "42" give "Type:Survey
        /// SurveyId:42".
        /// </summary>
        public DownloadFailedException(string type, string surveyId) : base(FormattableString.Invariant($"Type:{type} SurveyId:{surveyId}"))
        {
        }

        public DownloadFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DownloadFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
