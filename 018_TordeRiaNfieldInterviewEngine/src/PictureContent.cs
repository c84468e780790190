namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Paragraph can contain bitmap images and other type of images, references a file with an image located elsewhere
    /// (same subversion directory for instance)
    /// </summary>
    public class PictureContent : BasicParagraphContentValueBase
    {
        /// <summary>
        /// File name of the image (with file extension)
        /// </summary>
        public string RelativeFileName { get; set; }
    }
}
