namespace TordeRia.Nfield.Capi.Interviewing.Service.Client
{
    using System.IO;

    /// <summary>
    /// A file to upload: its content and, when given, its name.
    /// </summary>
    public class FileParameter
    {
        public FileParameter(Stream data)
            : this(data, null)
        {
        }

        public FileParameter(Stream data, string fileName)
        {
            Data = data;
            FileName = fileName;
        }

        public Stream Data { get; private set; }

        public string FileName { get; private set; }
    }
}
