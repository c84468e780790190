/*
 * Contract for deleting captured media of one interview, except items to keep, or of a whole
 * survey; toKeep is a non-generic IEnumerable, so its element type is open.
 */
using System.Collections;

namespace Nfield.Capi.Client.Core.Media
{
    public interface ICapturedMediaFileCleaner
    {
        void CleanInterviewFilesExcept(string surveyId, string interviewId, IEnumerable toKeep);

        void CleanAll(string surveyId);
    }
}
