namespace Nfield.Capi.Client.Core.Repositories
{
    /// <summary>
    /// Describes one captured media file belonging to an interview; carries no behaviour.
    /// </summary>
    public class CapturedMediaFileInfo
    {
        public string InterviewId { get; set; }

        public string FullName { get; set; }

        public string FileName { get; set; }
    }
}
