using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    /// <summary>
    /// Block whose field can be read and reassigned.
    /// </summary>
    public interface IMultiBlock : IBlock
    {
        IField Field { get; set; }
    }
}
