/*
 * Draws random numbers for ordering lists and logs each draw in the current position's change
 * history. Undoing a screen hands its numbers back onto a stack that later draws use first, so
 * stepping back and then forward again repeats the same order. GenerateArray builds an index array
 * and shuffles or rotates its leading part.
 */
using System.Collections.Generic;
using System.ServiceModel;
using TordeRia.Collections;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
	internal class Randomizer : IRandomizer, IUndoRandomNumber, IExtension<ExecutionContext>
	{
		internal IExecutionContext ExecutionContext;
		private readonly System.IRandom _random;
		private readonly IChangeFactory _changeFactory;
		private readonly Stack<int> _futureNumbers = new Stack<int>();
		private IPosition _position;

		public Randomizer(System.IRandom random, IChangeFactory changeFactory)
		{
			Ensure.ArgumentNotNull(random, "random");
			Ensure.ArgumentNotNull(changeFactory, "changeFactory");

			_random = random;
			_changeFactory = changeFactory;
		}

		private IPosition Position
		{
			get { return _position ?? (_position = ExecutionContext.GetExtension<IPosition>()); }
		}

		public void UndoNumber(int number)
		{
			_futureNumbers.Push(number);
		}

		public int Next(int max)
		{
			// Needs an attached context and a current position; the raw number is logged, so undo
			// returns it unscaled.
			var history = Position.Current.ChangeHistory;
			var number = _futureNumbers.Count > 0 ? _futureNumbers.Pop() : _random.Next();
			history.Add(_changeFactory.CreateRandomNumberChange(this, number));
			// Scaled as number * max / int.MaxValue in long arithmetic so the product cannot
			// overflow: number 1073741823 with max 10 gives 4.
			var bigResult = (long)number * max;
			var result = bigResult / int.MaxValue;
			return (int)result;
		}

		public IEnumerable<int> FutureNumbers 
		{
			get
			{
				return _futureNumbers;
			}
			set
			{
				// Preset numbers are accepted only while the stack is empty; each is pushed in
				// order, so the last one given is drawn first.
				if (_futureNumbers.Count > 0)
				{
					throw new System.InvalidOperationException("Cannot override Future Numbers when numbers have been generated");
				}
				if (null == value)
					return;
				foreach (var number in value)
				{
					_futureNumbers.Push(number);
				}
			}
		}
		public int[] GenerateArray(Order order, int totalCount, int? totalNumberOfElementsToOrder = null)
		{
			// Example: 5 elements with 3 to order shuffle or rotate only the first 3, and the last
			// 2 stay where they are; other Order values leave the array as created.
			var numberOfElementsToOrder = System.Math.Min(totalCount, totalNumberOfElementsToOrder ?? totalCount);
			var result = IntegerArray.CreateIndexedArray(totalCount);

			switch (order)
			{
				case Order.Randomized:
					RandomizeArray(result, numberOfElementsToOrder);
					break;
				case Order.Rotated:
					RotateArray(result, numberOfElementsToOrder);
					break;
			}

			return result;
		}

		private void RandomizeArray(int[] array, int numberOfElementsToRandomize)
		{
			// Walks from the end of the leading part down, swapping each slot i with slot Next(i +
			// 1).
			for (var i = numberOfElementsToRandomize - 1; i > 0; i--)
			{
				var a = Next(i + 1);
				var t = array[i];
				array[i] = array[a];
				array[a] = t;
			}
		}

		private void RotateArray(int[] array, int numberOfElementsToRotate)
		{
			// Rotates left n times: a,b,c,d with n = 1 becomes b,c,d,a.
			var n = Next(numberOfElementsToRotate);
			for (var nRotate = 0; nRotate < n; nRotate++)
			{
				var first = array[0];
				for (var i = 0; i < numberOfElementsToRotate - 1; i++)
					array[i] = array[i + 1];
				array[numberOfElementsToRotate - 1] = first;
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
			_position = null;
		}
	}
}
