using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Container for runtime state of executing blocks. Stored in interview context.
    /// </summary>
    public interface IExecutingBlockContainer
    {
        IExecutingBlock GetExecutingBlock(long id);
        /// <summary>
        /// This overload lets a caller choose between plain lookup and lookup that creates a
        /// missing block.
        /// </summary>
        IExecutingBlock GetExecutingBlock(long id, bool createIfNotFound);

        string GetRuntimeId(IBlock block);
        IField GetCurrentRecordPosition(IBlock block);
    }
}
