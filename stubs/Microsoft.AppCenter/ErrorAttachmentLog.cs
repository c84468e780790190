// Stand-in for Microsoft.AppCenter.Crashes.ErrorAttachmentLog: a file attached to a crash report.
// Nothing is sent anywhere; the attachment only holds its name, content type and bytes.
using System.Text;

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public byte[] Data { get; set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog
            {
                FileName = fileName,
                ContentType = "text/plain",
                Data = Encoding.UTF8.GetBytes(text ?? string.Empty),
            };

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string fileName, string contentType) =>
            new ErrorAttachmentLog { FileName = fileName, ContentType = contentType, Data = data };
    }
}
