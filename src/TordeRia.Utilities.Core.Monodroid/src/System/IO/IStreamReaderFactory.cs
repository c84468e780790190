namespace System.IO
{
    /// <summary>Creates instances of <see cref="IStreamReader" /></summary>
    public interface IStreamReaderFactory
    {
        /// <summary>
        /// Wraps a stream in an IStreamReader.
        /// </summary>
        IStreamReader CreateReader(Stream stream);
    }
}
