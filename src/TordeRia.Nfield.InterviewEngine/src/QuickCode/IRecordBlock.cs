using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    /// <summary>
    /// Block representing QuickCode RECORD command.
    /// </summary>
    internal interface IRecordBlock : ICompoundBlock
    {
        /// <summary>
        /// Gets the field used for record ID.
        /// </summary>
        IField Field { get; }

        /// <summary>
        /// Gets the file name that is recorded to.
        /// </summary>
        IArgument FileName { get; }
    }
}
