/*
 * A picture within a basic paragraph, naming its file by relative path.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class PictureContent : BasicParagraphContentValueBase
    {
        public string RelativeFileName { get; set; }
    }
}
