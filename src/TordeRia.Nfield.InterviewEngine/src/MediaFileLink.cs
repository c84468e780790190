namespace TordeRia.Nfield.InterviewEngine
{
    using System;

    /// <summary>
    /// Performer needs a direct link to the file in his/her language.
    /// </summary>
    public class MediaFileLink
    {
        /// <summary>
        /// Immutable: both values are fixed at construction. Neither is checked for null.
        /// </summary>
        public MediaFileLink(String fileName, String uri)
        {
            this.FileName = fileName;
            this.Uri = uri;
        }

        public string FileName { get; }

        public string Uri { get; }
    }
}
