namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using StructuredDocuments;
    using QuickCode;
        
    /// <summary>
    /// One runtime state object that acts as a repeat, a subroutine or a category list reference,
    /// depending on which Activate method was called.
    /// </summary>
    internal class ExecutingBlock : IExecutingBlock, IExecutingRepeat, IExecutingSubroutine, IExecutingCategoryListReference
    {
        IExecutingBlock _previous;
        bool _hasRepeatEnded = false;
        internal IDocumentElement<IBlock> _returnTo;
        ICategoryListReferenceBlock _activeList = null;

        /// <summary>
        /// Gets the current repetition.
        /// </summary>
        /// <value>The current repetition.</value>
        public int CurrentRepetition
        {
            // CurrentOrder is 1-based and the repeat numbers are 0-based. For example order 2 with
            // numbers [3,0,1] gives repetition 1.
            get { return RepeatNumbers[CurrentOrder - 1] + 1; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public bool Active { get; private set; }

        /// <summary>
        /// Deactivates this instance.
        /// </summary>
        /// <returns></returns>
        public IExecutingBlock Deactivate()
        {
            Active = false;
            // The order is reset only for blocks that are not subroutines.
            if (_returnTo == null)
            {
                // This keeps CurrentOrder at 0 after ending a repeat or list.
                CurrentOrder = 0;
            }
            RepeatNumbers = null;
            _returnTo = null;
            _activeList = null;
            // Returns the outer state that was saved at activation so the caller can restore it.
            return _previous;
        }

        /// <summary>
        /// Gets or sets the current order.
        /// </summary>
        /// <value>The current order.</value>
        public int CurrentOrder { get; set; }

        /// <summary>
        /// Gets the id prefix.
        /// </summary>
        /// <param name="executingBlocks">The executing blocks.</param>
        /// <returns></returns>
        public string GetRuntimeId(IExecutingBlockContainer executingBlocks)
        {
            if (executingBlocks == null)
            {
                return string.Empty;
            }
            // The subroutine return point comes before the active list when both are set.
            if (_returnTo != null)
            {
                return executingBlocks.GetRuntimeId(_returnTo.Element);
            }
            if (_activeList != null)
            {
                return executingBlocks.GetRuntimeId(_activeList);
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the current record number.
        /// </summary>
        /// <param name="executingBlocks">The executing blocks.</param>
        /// <returns></returns>
        public int GetRecordPosition(IExecutingBlockContainer executingBlocks)
        {
            if (executingBlocks != null && _returnTo != null)
                return executingBlocks.GetCurrentRecordPosition(_returnTo.Element).Position;
            return 0;
        }

        #region IExecutingRepeat members

        /// <summary>
        /// Activates the repeat.
        /// </summary>
        /// <param name="previous">The previous execution state.</param>
        /// <param name="count">The count of repetitions.</param>
        /// <param name="activateType">Type of the activate.</param>
        /// <param name="randomizer">Generates random number sequences</param>
        public void ActivateRepeat(IExecutingBlock previous, int count, Order activateType, IRandomizer randomizer)
        {
            // The array is as long as count; the Order value decides how the randomizer arranges
            // it.
            int[] repetitions = randomizer.GenerateArray(activateType, count, count);   
            ActivateRepeat(previous, repetitions);
        }

        /// <summary>
        /// Activates the repeat.
        /// </summary>
        /// <param name="previous">The previous execution state.</param>
        /// <param name="repetitions">The repetition numbers. This sequence determines how many times the repeat is repeated.</param>
        public void ActivateRepeat(IExecutingBlock previous, int[] repetitions)
        {
            _previous = previous;
            Active = true;
            // The array is kept as given, not copied.
            RepeatNumbers = repetitions;   
            _hasRepeatEnded = false;
        }

       /// <summary>
        /// Gets the repeat numbers.
        /// </summary>
        /// <value>The repeat numbers.</value>
        public int[] RepeatNumbers { get; private set; }

        /// <summary>
        /// Ends the repeat.
        /// </summary>
        public void EndRepeat()
        {
            _hasRepeatEnded = true;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has repeat ended.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has repeat ended; otherwise, <c>false</c>.
        /// </value>
        public bool HasRepeatEnded
        {
            get { return _hasRepeatEnded; }
        }

        #endregion

        #region IExecutingSubroutine members

        /// <summary>
        /// Activates the subroutine.
        /// </summary>
        /// <param name="returnTo">Block to return to when the subroutine is finished.</param>
        public void ActivateSubroutine(IDocumentElement<IBlock> returnTo)
        {
            // Activating a subroutine leaves the repeat numbers and _previous unchanged.
            Active = true;
            _returnTo = returnTo;
        }

        /// <summary>
        /// Gets the re-admission point.
        /// </summary>
        /// <value>The block where the subroutine should continue.</value>
        public IDocumentElement<IBlock> ReturnTo { 
            get 
            {
                return _returnTo;
            }
        }

        /// <summary>
        /// Gets/sets whether return to block has been visited.
        /// </summary>
        public bool LetReturnContinue { get; set; }
        #endregion

        #region IExecutingCategoryListReference members

        /// <summary>
        /// Activates a list.
        /// </summary>
        /// <param name="listReferenceBlock">The list reference block.</param>
        public void ActivateCategoryListReference(ICategoryListReferenceBlock listReferenceBlock)
        {
            Active = true;
            _activeList = listReferenceBlock;
        }

        /// <summary>
        /// Gets the active list reference.
        /// </summary>
        /// <value>The active list reference.</value>
        public ICategoryListReferenceBlock ActiveCategoryListReference
        {
            get
            {
                return _activeList;
            }
        }
        #endregion
    }
}
