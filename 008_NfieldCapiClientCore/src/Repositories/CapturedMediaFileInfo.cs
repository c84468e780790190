/*
 * Plain data holder pairing an interview id with a captured media file's full path and file name.
 */
using TordeRia;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Repositories
{
    public class CapturedMediaFileInfo
    {
        public string InterviewId { get; set; }
        public string FullName { get; set; }
        public string FileName { get; set; }
    }
}
