namespace TordeRia.Nfield.InterviewEngine.Builders.DataMap
{
    /// <summary>
    /// Tracks one branch point of the simulated interview, so the data map walk takes each route
    /// once and a decision reached again by looping does not run forever.
    /// </summary>
    internal class DataMapDecision
    {
        private bool _visitedFalseRoute;
        private bool _visitedTrueRoute;
        private bool _isProcessed;

        /// <summary>
        /// Gets or sets the unique id of the decision. This is used to identify the decision when it is replayed.
        /// The value is gained by the source questionnaire block id and the source questionnaire index file placement
        /// </summary>
        public string UniqueId { get; set; }

        /// <summary>
        /// Gets a value indicating whether this decision has been processed. This property is used to determine if a decision needs to be generated again.
        /// </summary>
        public bool IsProcessed => IsVisited || _isProcessed;

        /// <summary>
        /// Gets a value indicating whether this decision has been visited.
        /// This property is used to mark the decision as processed and prevent infinite loops.
        /// A decision is considered visited after we have gone down the logical routes both true and false.
        /// </summary>
        public bool IsVisited => _visitedFalseRoute && _visitedTrueRoute;

        /// <summary>
        /// Marks this decision as processed manually, useful when we don't intend to go through the decision.
        /// </summary>
        public void MarkAsProcessed()
        {
            // Makes IsProcessed true even though neither route was recorded, so the decision is
            // not generated again.
            _isProcessed = true;
        }

        /// <summary>
        /// Method indicating whether the decision should be evaluated to true or false, starts by evaluation to false first
        /// until both paths has been visited once.
        /// </summary>
        /// <param name="trueFirst">if set to <c>true</c> true first.</param>
        /// <returns>the outcome of the decision</returns>
        public bool MakeDecision(bool trueFirst)
        {
            // Some decisions will make us end up in the call tree over and over again
            // mainly all indexing statements like incrementing sequences need to only
            // happen once in these cases we need to mark the decision as visisted, so we don't try to evaluate it again.

            // Start by the false branch
            if (!_visitedFalseRoute)
            {
                // First call: returns trueFirst. With MakeDecision(true), the first visit goes
                // down the true route even though the flag set is the false one.
                _visitedFalseRoute = true;
                return trueFirst;
            }

            // Then walk the true branch
            if (!_visitedTrueRoute)
            {
                // Second call returns the opposite of the first, so both outcomes are produced
                // exactly once.
                _visitedTrueRoute = true;
                return !trueFirst;
            }

            // From the third call on, both routes are visited and the answer is always false,
            // which ends repeated passes.
            return false;
        }
    }
}
