/*
 * A paragraph content type that adds a relative file name.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public class PictureContent : BasicParagraphContentValueBase
    {
        public string RelativeFileName { get; set; }
    }
}
