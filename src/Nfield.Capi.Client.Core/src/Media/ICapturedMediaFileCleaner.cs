/*
 * Deletes captured media for one interview, for a whole survey, or only the temporary files.
 * CleanInterviewFilesExcept takes a non-generic IEnumerable of items to keep.
 */
using System.Collections;

namespace Nfield.Capi.Client.Core.Media
{
    public interface ICapturedMediaFileCleaner
    {
        void CleanInterviewFiles(string surveyId, string interviewId);

        void CleanInterviewFilesExcept(string surveyId, string interviewId, IEnumerable toKeep);

        void CleanTempInterviewFiles(string surveyId, string interviewId);

        void CleanAll(string surveyId);
    }
}
