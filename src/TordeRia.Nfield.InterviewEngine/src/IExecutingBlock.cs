using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Tracks when and how many times an active block has been executed. Used for hot path optimization.
    /// </summary>
    public interface IExecutingBlock
    {
        int CurrentRepetition { get; }

        bool Active { get; }

        IExecutingBlock Deactivate();

        int CurrentOrder { get; set; }

        int LineNumber { get; set; }
        
        /// <summary>
        /// Runtime id and record position are resolved against the given container, not from the
        /// block alone.
        /// </summary>
        string GetRuntimeId(IExecutingBlockContainer executingBlocks);
        
        int GetRecordPosition(IExecutingBlockContainer executingBlocks);
    }
}
