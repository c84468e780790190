using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Runtime state of a quick-code block while the interview is executing it.
    /// </summary>
    public interface IExecutingBlock
    {
        int CurrentRepetition {get;}
        bool Active { get; }
        /// <summary>
        /// Returns a block instead of changing this one in place, so callers should keep and use
        /// the returned instance.
        /// </summary>
        IExecutingBlock Deactivate();
        int CurrentOrder { get; set; }

        /// <summary>
        /// The id depends on the container passed in, so the same block can give different ids in
        /// different containers.
        /// </summary>
        string GetRuntimeId(IExecutingBlockContainer executingBlocks);
        int GetRecordPosition(IExecutingBlockContainer executingBlocks);
    }

    public interface IExecutingBlockContainer
    {
        /// <summary>
        /// Overload without the create flag. Whether a missing block is created is left to the
        /// implementation.
        /// </summary>
        IExecutingBlock GetExecutingBlock(long id);
        IExecutingBlock GetExecutingBlock(long id, bool createIfNotFound);
        // produces a unique id at interview runtime given the block, 0 when the block is not executing
        string GetRuntimeId(IBlock block);
        IField GetCurrentRecordPosition(IBlock block);
    }
}
