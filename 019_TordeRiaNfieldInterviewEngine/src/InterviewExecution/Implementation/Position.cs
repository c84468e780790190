/*
 * Tracks where an interview is as a stack of position items. Setting Current pushes one, and
 * moving back pops items and undoes each one's recorded changes against the attached execution
 * context until a question block is reached. Increases to the screen counter are logged in the
 * current item's history, so going back restores the older count. Attach must be called before
 * moving back, because undoing needs the context.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Builders.StaticTexts;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
	internal class Position : IPosition, IExtension<ExecutionContext>
	{
		/// <summary>
		/// After MoveToPreviousScreen, CurrentPosition holds an item that has already been popped,
		/// so the stack no longer contains it.
		/// </summary>
		internal readonly Stack<PositionItem> PositionHistory = new Stack<PositionItem>();
		internal PositionItem CurrentPosition;
		internal int ScreenCount;

		internal IExecutionContext ExecutionContext;

		public bool HasPrevious
		{
			get { return HasPreviousQuestion(-1); }
		}

		public bool HasPreviousQuestion(int questionNumber)
		{
			// With -1 the current item is left out, so HasPrevious asks for an earlier question;
			// with a number, the current item still counts.
			var positions = PositionHistory.Where(positionItem => questionNumber != -1 || positionItem != Current);
			return positions.Any(positionItem => positionItem.Block != null && 
				positionItem.Block.BlockType == BlockType.Question && 
				(questionNumber == -1 || ((IQuestionBlock)positionItem.Block).QuestionNumber == questionNumber));
		}

		public IBlock MoveToPrevious()
		{
			// Two items are needed: the top one is dropped and undone here, and
			// MoveToPreviousScreen then pops at least one more.
			if (PositionHistory.Count < 2)
				throw new System.InvalidOperationException("No more questions in history");
			PositionHistory.Pop().ChangeHistory.Undo(ExecutionContext);
			return MoveToPreviousScreen(-1);
		}

		public IBlock MoveToPreviousScreen(int questionNumber)
		{
			if (PositionHistory.Count == 0)
				throw new System.InvalidOperationException("No more questions in history");

			if (questionNumber != -1 && !HasPreviousQuestion(questionNumber))
				return null;

			// Every popped item's changes are undone, including non-question items; the loop stops
			// on a matching question or when the stack empties, and then the last popped block is
			// returned whatever its type.
			do
			{
				CurrentPosition = PositionHistory.Pop();
				CurrentPosition.ChangeHistory.Undo(ExecutionContext);
			} while (PositionHistory.Count > 0 && 
				(CurrentPosition.Block.BlockType != BlockType.Question ||
				(questionNumber != -1 && ((IQuestionBlock)CurrentPosition.Block).QuestionNumber != questionNumber))
				);
			return CurrentPosition.Block;
		}

		public PositionItem Current
		{
			get { return CurrentPosition; }
			set
			{
				// Do not allow null current value
				Ensure.ArgumentNotNull(value, "value");
				CurrentPosition = value;
				PositionHistory.Push(value);
			}
		}

		public void Undo()
		{
			// First item on the stack is not popped as is should be undoable a second time.
			PositionHistory.Pop();
			// Only the top entry is discarded, and its changes are not undone; the entry below
			// stays on the stack and becomes Current.
			CurrentPosition = PositionHistory.Peek();
		}

		public IBlock MoveToNext()
		{
			if (Current == null)
				return null;
			var block = Current.Block;
			var nextSibling = block.NextSibling;
			return nextSibling != null ? nextSibling.Element : null;
		}

		public void MoveToBeginning(IResumeData resumeData)
		{
			Ensure.ArgumentNotNull(resumeData, "resumeData");

			while (PositionHistory.Count > 0)
			{
				// The first question met while walking back, starting with the current item
				// itself, sets LastRuntimeId once; later passes keep it because it is no longer
				// empty.
				MoveToPreviousScreen(-1);
				// If not on a resume position store position as last question visited
				if (string.IsNullOrEmpty(resumeData.LastRuntimeId) && Current.Block.BlockType == BlockType.Question)
				{
					var executingBlockContainer = ExecutionContext.GetExtension<IExecutingBlockContainer>();
					resumeData.LastRuntimeId = executingBlockContainer.GetRuntimeId(Current.Block);
				}
			}
		}

		public IExecutingBlock CurrentRepeat { get; set; }

		public int CurrentScreenCount
		{
			get { return ScreenCount; }
			set
			{
				// Only increases are logged with the old count, so a decrease cannot be undone and
				// does not touch Current.
				if (value > ScreenCount)
				{
					Current.ChangeHistory.Add(new ScreenCountChange(ScreenCount));
				}

				ScreenCount = value;
			}
		}

		public void Attach(ExecutionContext owner)
		{
			Ensure.ArgumentNotNull(owner, "owner");
			ExecutionContext = owner;
		}

		public void Detach(ExecutionContext owner)
		{
			ExecutionContext = null;
		}
	}
}
