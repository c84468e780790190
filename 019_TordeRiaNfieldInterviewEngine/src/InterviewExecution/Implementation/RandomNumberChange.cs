/*
 * Undo entry for one drawn random number, which hands the number back to the randomizer so a later
 * draw reuses it.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal class RandomNumberChange : IChange
	{
		private readonly int _number;
		private readonly IUndoRandomNumber _undoRandomNumber;

		internal RandomNumberChange(IUndoRandomNumber undoRandomNumber, int number)
		{
			Ensure.ArgumentNotNull(undoRandomNumber, "undoRandomNumber");

			_number = number;
			_undoRandomNumber = undoRandomNumber;
		}

		public void Undo(IExecutionContext context)
		{
			Unused.Parameter(context);
			_undoRandomNumber.UndoNumber(_number);
		}
	}
}
