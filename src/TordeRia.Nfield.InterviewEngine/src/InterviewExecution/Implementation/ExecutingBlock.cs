/*
 * Holds the runtime state of one executing repeat, subroutine or category list reference,
 * serialized with protobuf-net. Activation methods record what started the block. Deactivate
 * clears that state and hands back the block that was active before, so active blocks form a
 * chain. Repeat order comes from RepeatNumbers and CurrentOrder, while the subroutine call site
 * and the list reference supply the runtime id and record position that ExecutingBlockContainer
 * builds on.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation {
	[ProtoContract(AsReferenceDefault = true)]
	internal class ExecutingBlock : IExecutingBlock, IExecutingRepeat, IExecutingSubroutine, IExecutingCategoryListReference {
		/// <summary>
		/// The ProtoMember tags are the stored format of this state; renumbering them breaks
		/// reading state that was saved earlier.
		/// </summary>
		[ProtoMember(1)]
		private IExecutingBlock _previous;

		[ProtoMember(2)]
		private bool _hasRepeatEnded;

		[ProtoMember(3)]
		internal IBlock _returnTo;

		[ProtoMember(4)]
		private ICategoryListReferenceBlock _activeList;

		public int CurrentRepetition
		{
			get
			{
				// RepeatNumbers entries are one lower than the repetition they stand for, and
				// CurrentOrder indexes them from one: with {2, 0, 1} and CurrentOrder 1 this
				// returns 3, and CurrentOrder 0 returns 0. A block that is inactive or has no
				// RepeatNumbers reports 1, whatever its CurrentOrder is.
				if (Active && RepeatNumbers != null) {
					return CurrentOrder == 0 ? 0 : RepeatNumbers[CurrentOrder - 1] + 1;
				}
				return 1;
			}
		}
		[ProtoMember(5)]
		public bool Active { get; private set; }

	    public IExecutingBlock Deactivate() {
	        Active = false;
	        // CurrentOrder survives deactivation only for a subroutine, because _returnTo is set
	        // only by ActivateSubroutine; ExecutingBlockContainer puts that value into subroutine
	        // runtime ids.
	        if (_returnTo == null)
	            CurrentOrder = 0;
	        RepeatNumbers = null;
	        _returnTo = null;
	        _activeList = null;
	        return _previous;
	    }

		[ProtoMember(6)]
		public int CurrentOrder { get; set; }

		public int LineNumber { get; set; }

		public string GetRuntimeId(IExecutingBlockContainer executingBlocks)
		{
			if (executingBlocks == null)
				return string.Empty;
			// The subroutine call site takes precedence over an active list reference when both
			// are set.
			if (_returnTo != null)
				return executingBlocks.GetRuntimeId(_returnTo.Element);
			if (_activeList != null)
				return executingBlocks.GetRuntimeId(_activeList);
			return string.Empty;
		}

		public int GetRecordPosition(IExecutingBlockContainer executingBlocks) {
			if (executingBlocks != null && _returnTo != null) {
				var field = executingBlocks.GetCurrentRecordPosition(_returnTo.Element);
				return field.Position;
			}
			return 0;
		}

		public void ActivateRepeat(IExecutingBlock previous)
		{
			ActivateRepeat(previous, null);
		}
		public void ActivateRepeat(IExecutingBlock previous, int[] repetitions)
		{
			_previous = previous;
			Active = true;
			RepeatNumbers = repetitions;
			_hasRepeatEnded = false;
		}
		public void SetOrder(int count, IOrderedBlock repeatBlock, IRandomizer randomizer) {
			RepeatNumbers = randomizer.GenerateArray(repeatBlock, count, count, null);
		}
		[ProtoMember(7)]
		public int[] RepeatNumbers { get; private set; }
		public void EndRepeat()
		{
			_hasRepeatEnded = true;
		}
		public bool HasRepeatEnded
		{
			get { return _hasRepeatEnded; }
		}

		[ProtoMember(9)]
		public string TableName { get; set; }
		[ProtoMember(10)]
		public string TableDescription { get; set; }
		public int NumberOfPossibleIterations { get; set; }

        // Subroutines
        public void ActivateSubroutine(IDocumentElement<IBlock> returnTo) {
            Active = true;
            LineNumber = returnTo.Element.LineNumber;
            _returnTo = returnTo.Element;
        }
        public IDocumentElement<IBlock> ReturnTo {
            get {
                return _returnTo;
            }
        }
        [ProtoMember(8)]
        public bool LetReturnContinue { get; set; }

        public void ActivateCategoryListReference(ICategoryListReferenceBlock listReferenceBlock) {
            Active = true;
            _activeList = listReferenceBlock;
        }

        public ICategoryListReferenceBlock ActiveCategoryListReference { get { return _activeList; } }
    }
}
