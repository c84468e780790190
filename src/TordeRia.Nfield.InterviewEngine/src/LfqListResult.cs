namespace TordeRia.Nfield.InterviewEngine
{
    using System.Collections.Generic;
    /// <summary>
    /// List of some selected levels of selector.
    /// </summary>
    public class LfqListResult
    {
        /// <summary>
        /// Only the selected levels. AvailableLevelCount reports how many exist in total, so it can
        /// exceed the number of Levels.
        /// </summary>
        public IEnumerable<string> Levels { get; set; }
        public int AvailableLevelCount { get; set; }
    }
}
