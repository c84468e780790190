/*
 * Tracks where an interview is in the questionnaire and keeps a stack of visited positions. Each
 * position carries the changes made while it was shown, so the engine steps back by popping
 * entries and undoing their changes. SetCurrentAsync is the only way forward: it records the
 * position, replaces a top entry for the same block instance and pushes the new entry unless the
 * block sits inside an init block. The backward methods pop until they reach a block that matches
 * a requested question number or one of two sentinel values. All data lives in the PositionState
 * reached through State.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof (IExecutionContextExtension), AllowMultipleBindings = true)]
    internal class Position : ExecutionContextExtensionBase<IPosition, PositionState>, IPosition
    {
        /// <summary>
        /// Sentinel for questionNumber arguments under which any Block, Matrix or Question entry
        /// counts as a target. Positive values name a real question number.
        /// </summary>
        public const int GotoPreviousQuestion = -1;
        /// <summary>
        /// Sentinel that accepts any entry whose block is set, whatever its type.
        /// </summary>
        public const int GotoPreviousScreen = -2;

        public Task InitializeAsync(CancellationToken cancellationToken)
        {
            return InitializeAsync(ExecutionContext.Survey.Questionnaire, cancellationToken);
        }

        /// <summary>
        /// Starts at the questionnaire's first child with an empty-GUID screen id. It goes through
        /// SetCurrentAsync, so it becomes the first history entry unless it sits under an init
        /// block.
        /// </summary>
        public Task InitializeAsync(IQuestionnaire questionnaire, CancellationToken cancellationToken)
        {
            var positionItem = new PositionItem
            {
                Block = questionnaire.FirstChild.Element,
                ScreenId = Guid.Empty.ToString()
            };
            return SetCurrentAsync(positionItem, cancellationToken);
        }

        public bool HasPrevious
        {
            get { return HasPreviousQuestion(GotoPreviousQuestion); }
        }

        public bool HasPreviousQuestion(int questionNumber)
        {
            // For the previous-question sentinel, the entry that is Current is skipped by
            // reference, so the screen being shown is not a place to go back to. For any other
            // number, every entry is checked.
            var filteredPositionHistory = State.PositionHistory.Where(positionItem => (questionNumber != GotoPreviousQuestion || !ReferenceEquals(positionItem, Current)));
            return filteredPositionHistory.Any(positionItem => IsTargetBlock(questionNumber, positionItem));
        }

        private static bool IsTargetBlock(int questionNumber, PositionItem positionItem)
        {
            // Entries without a block never match. For example, -1 matches a Block, Matrix or
            // Question, while 12 matches only a Question whose QuestionNumber is 12.
            if (positionItem.Block == null) return false;
            // to go back to a new block we will accept Block and Matrix
            if (questionNumber == GotoPreviousScreen) return true;
            if (questionNumber == GotoPreviousQuestion)
            {
                if (positionItem.Block.BlockType == BlockType.Block || positionItem.Block.BlockType == BlockType.Matrix)
                {
                    return true;
                }
            }
            if (positionItem.Block.BlockType != BlockType.Question) return false;
            return questionNumber == GotoPreviousQuestion || ((IQuestionBlock)positionItem.Block).QuestionNumber == questionNumber;
        }

        public async Task<IBlock> MoveToPreviousAsync(CancellationToken cancellationToken)
        {
            // Needs the current screen plus at least one earlier entry. The top entry is popped
            // and its changes undone. MoveToPreviousScreenAsync then keeps popping to the nearest
            // Block, Matrix or Question, which becomes Current.
            if (State.PositionHistory.Count < 2)
            {
                throw new InvalidOperationException("No more questions in history");
            }
            var oldPosition = State.PositionHistory.Pop();
            await oldPosition.ChangeHistory.UndoAsync(ExecutionContext, cancellationToken);
            var undoBlock = await MoveToPreviousScreenAsync(-1, cancellationToken);
            return undoBlock;
        }

        public async Task<IBlock> MoveToPreviousScreenAsync(int questionNumber, CancellationToken cancellationToken)
        {
            if (State.PositionHistory.Count == 0)
            {
                throw new InvalidOperationException("No more questions in history");
            }
            // For a real question number, nothing is popped when no entry matches, and null tells
            // the caller so.
            if (questionNumber > 0 && !HasPreviousQuestion(questionNumber))
            {
                return null;
            }
            // Pops and undoes at least one entry, then stops at the first match or when the stack
            // is empty. Without a match, the oldest entry ends up Current. The entry reached is
            // also removed from the stack.
            do
            {
                cancellationToken.ThrowIfCancellationRequested();
                State.CurrentPosition = State.PositionHistory.Pop();
                await State.CurrentPosition.ChangeHistory.UndoAsync(ExecutionContext, cancellationToken);
            } while (State.PositionHistory.Count > 0 && !IsTargetBlock(questionNumber, State.CurrentPosition));
            return State.CurrentPosition.Block;
        }

        public PositionItem Current
        {
            get
            {
                return State.CurrentPosition;
            }
        }

        public async Task SetCurrentAsync(PositionItem position, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(position, "position");
            State.CurrentPosition = position;
            var executingBlockContainer = ExecutionContext.GetExtension<IExecutingBlockContainer>();
            // The runtime id has to be set before the duplicate check, which compares it with the
            // top entry's id.
            position.BlockRuntimeId = executingBlockContainer.GetRuntimeId(position.Block);

            await PreventDuplicatesInPositionHistoryAsync(position, cancellationToken);

            // Positions inside an init block become Current but are never pushed, so going back
            // cannot land in them.
            if (position.Block.FindTypedParent<IInitBlock>() == null)
                State.PositionHistory.Push(position);
        }

        private async Task PreventDuplicatesInPositionHistoryAsync(PositionItem newPosition, CancellationToken cancellationToken)
        {
            // With TreatAsNewInstance set, revisiting the same block stacks a second entry instead
            // of replacing the first.
            if (TreatAsNewInstance)
            {
                return;
            }

            if (State.PositionHistory.Count > 0)
            {
                var lastPosition = State.PositionHistory.Peek();
                // The same runtime instance and the same source line mean the block is shown
                // again. The old entry is popped and its changes undone before the new one is
                // pushed.
                if (lastPosition.BlockRuntimeId == newPosition.BlockRuntimeId
                    && lastPosition.Block.LineNumber == newPosition.Block.LineNumber)
                {
                    State.PositionHistory.Pop();
                    await lastPosition.ChangeHistory.UndoAsync(ExecutionContext, cancellationToken);
                }
            }
        }

        public void Undo()
        {
            // Unlike the async methods, this drops the top entry without undoing its changes. It
            // needs at least two entries, because Stack.Peek throws on an empty stack.
            State.PositionHistory.Pop();
            State.CurrentPosition = State.PositionHistory.Peek();
        }

        public IBlock MoveToNext()
        {
            if (Current == null)
            {
                return null;
            }
            var currentBlock = Current.Block;
            // Returns only the sibling's element. Current and the history stay untouched.
            var nextBlock = currentBlock.NextSibling;
            return nextBlock == null ? null : nextBlock.Element;
        }

        public async Task MoveToBeginningAsync(IResumeData resumeData, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(resumeData, "resumeData");
            MovingToBeginning = true;
            // Walks back to the start, undoing every recorded change. The first question reached,
            // which is the latest question in history, fills LastRuntimeId if the caller left it
            // empty.
            while (State.PositionHistory.Count > 0)
            {
                await MoveToPreviousScreenAsync(GotoPreviousQuestion, cancellationToken);
                if (string.IsNullOrEmpty(resumeData.LastRuntimeId) && Current.Block.BlockType == BlockType.Question)
                {
                    var executingBlockContainer = ExecutionContext.GetExtension<IExecutingBlockContainer>();
                    resumeData.LastRuntimeId = executingBlockContainer.GetRuntimeId(Current.Block);
                }
            }

            MovingToBeginning = false;
        }

        public IExecutingBlock CurrentRepeat
        {
            get { return State.CurrentRepeat; }
            set { State.CurrentRepeat = value; }
        }

        public int CurrentScreenCount 
        {
            get { return State.ScreenCount; }
            set 
            {
                // Only increases are recorded, by storing the old count in the current entry's
                // change history so undo restores it. For example, going from 4 to 5 records 4.
                // Current must be set whenever the count grows.
                if (value > State.ScreenCount) 
                { 
                    Current.ChangeHistory.Add(new ScreenCountChange(State.ScreenCount));
                }
                State.ScreenCount = value;
            }
        }

        public bool MovingToBeginning { get; private set; }
        
        public bool TreatAsNewInstance { get; set; }

        public void ClearHistory()
        {
            // Only the stack is emptied; CurrentPosition keeps its value.
            State.PositionHistory.Clear();
        }
    }
}
