/*
 * Holds a MIME type string plus integer width and height.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public class OutInfo
    {
        public string MimeType { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
