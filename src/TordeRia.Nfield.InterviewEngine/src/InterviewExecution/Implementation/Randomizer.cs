/*
 * Hands out random numbers during an interview and replays a recorded sequence, so that moving
 * back and forward gives the same values. Outside the init block, each number is appended to or
 * read from RandomizerState, the read index advances, and a RandomNumberChange is logged; undoing
 * the change calls UndoNumber to rewind. GenerateArray turns these numbers, and other answers,
 * into a display-order permutation of item indexes by shuffling, rotating, following another
 * variable or stored order, or sorting categories by text. While a matrix index is set, the
 * permutation for that index is cached and returned again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal class Randomizer : ExecutionContextExtensionBase<IRandomizer, RandomizerState>, IRandomizer, IUndoRandomNumber
    {
        private readonly Helpers.IRandom _random;
        private readonly IChangeFactory _changeFactory;
        private readonly IBlockFinder _blockFinder;
        private readonly IDynamicBlockFactory _dynamicBlockFactory;
        private IInterviewInitState _initState;
        private IPosition _position;
        /// <summary>
        /// -1 means no matrix is current, so arrays are neither cached nor read from the cache.
        /// </summary>
        private int _currentMatrixIndex;
        /// <summary>
        /// Holds one permutation per matrix index; a new dictionary replaces it whenever the index
        /// is set to -1.
        /// </summary>
        private Dictionary<int, int[]> _matrixRandomArrays;

        public Randomizer(Helpers.IRandom random, IChangeFactory changeFactory, IBlockFinder blockFinder,
            IDynamicBlockFactory dynamicBlockFactory)
        {
            Ensure.ArgumentNotNull(random, "random");
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");
            Ensure.ArgumentNotNull(dynamicBlockFactory, "dynamicBlockFactory");
            _random = random;
            _changeFactory = changeFactory;
            _blockFinder = blockFinder;
            _dynamicBlockFactory = dynamicBlockFactory;
            _currentMatrixIndex = -1;
            // Creates the cache dictionary. Later calls to SetCurrentMatrixIndex with a real index
            // rely on it existing.
            this.SetCurrentMatrixIndex(-1);
        }

        private IPosition Position
        {
            // Resolved lazily from the execution context and kept until Detach clears it.
            get { return _position ?? (_position = this.ExecutionContext.GetExtension<IPosition>()); }
        }

        private IInterviewInitState InitState
        {
            get { return _initState ?? (_initState = ExecutionContext.GetExtension<IInterviewInitState>()); }
        }
        /// <summary>
        /// Moves the read index back so the next calls to Next replay the same recorded numbers.
        /// For example, an index of 5 rewound by 2 makes the next call return recorded number 3.
        /// </summary>
        public void UndoNumber(int nItemsToMove)
        {
            State.CurrentNumberIndex -= nItemsToMove;
        }

        #region IRandomizer Members

        /// <summary>
        /// Returns a value in 0..max-1 taken from the next random number. For example, with
        /// recorded numbers [17, 4], an index of 1 and max 3, the call returns 4 % 3 = 1 and the
        /// index becomes 2.
        /// </summary>
        public int Next(int max)
        {
            int next;
            if (InitState.IsInInitBlock)
            {
                // Numbers drawn in the init block are neither recorded nor logged, so they are not
                // replayed after navigation.
                next = _random.Next();
            }
            else
            {
                // Replays an already recorded number when the index is inside the list, and only
                // draws and appends a new one past its end.
                if (State.CurrentNumberIndex < State.RandomNumbers.Count)
                {
                    next = State.RandomNumbers[State.CurrentNumberIndex];
                }
                else
                {
                    next = _random.Next();
                    State.RandomNumbers.Add(next);
                }
                State.CurrentNumberIndex++;
                var changeHistory = Position.Current.ChangeHistory;
                // One change is logged per number; consecutive changes merge into a single counted
                // entry, which lets undo rewind the right amount.
                changeHistory.Add(_changeFactory.CreateRandomNumberChange(this));
            }
            // A max of zero yields 0 instead of a division error.
            return max == 0 ? 0 : next % max;
        }

        public IEnumerable<int> AllRandomNumbers
        {
            get { return State.RandomNumbers; }
            // Only seeds an empty list: it throws if any number is already recorded, and ignores
            // null. CurrentNumberIndex is left as it is.
            set
            {
                if (State.RandomNumbers.Count > 0)
                {
                    throw new InvalidOperationException("Cannot add random numbers if there is already any number");
                }
                if (value == null)
                {
                    return;
                }
                foreach (var i in value)
                {
                    State.RandomNumbers.Add(i);
                }
            }
        }

        /// <summary>
        /// Returns an array of item indexes in display order. Only the first min(totalCount,
        /// totalNumberOfElementsToOrder) positions are reordered, and the rest keep their index
        /// order. With a null block, or an order not handled below, the index array comes back
        /// unchanged.
        /// </summary>
        public int[] GenerateArray(IOrderedBlock blockToOrder, int totalCount, int totalNumberOfElementsToOrder, IEnumerable<int> originalValues = null)
        {
            if (totalCount <= 1)
            {
                // Zero or one item leaves nothing to reorder, and no random number is consumed.
                return IntegerArray.CreateIndexedArray(totalCount);
            }
            int[] cachedRandomArray;
            if (_currentMatrixIndex != -1 &&
                _matrixRandomArrays.TryGetValue(_currentMatrixIndex, out cachedRandomArray))
            {
                // The cached array itself is returned for this matrix index, regardless of the
                // other arguments, so callers share the same instance.
                return cachedRandomArray;
            }
            var numberOfElementsToOrder = Math.Min(totalCount, totalNumberOfElementsToOrder);
            var randomizationArray = IntegerArray.CreateIndexedArray(totalCount);

            if (blockToOrder != null)
            {
                switch (blockToOrder.DisplayOrder)
                {
                    case Order.Randomized:
                        RandomizeArray(randomizationArray, numberOfElementsToOrder);
                        break;
                    case Order.Rotated:
                        RotateArray(randomizationArray, numberOfElementsToOrder);
                        break;
                    case Order.Ordered:
                        OrderArray(blockToOrder, randomizationArray, numberOfElementsToOrder, originalValues);
                        break;
                    case Order.Sorted:
                        OrderArrayFromSortedCategories(randomizationArray, blockToOrder, numberOfElementsToOrder, originalValues);
                        break;
                }
            }
            if (_currentMatrixIndex != -1)
            {
                _matrixRandomArrays[_currentMatrixIndex] = randomizationArray;
            }
            return randomizationArray;
        }

        public void SetCurrentMatrixIndex(int index)
        {
            if (index == -1)
            {
                _matrixRandomArrays = new Dictionary<int, int[]>();
            }
            _currentMatrixIndex = index;
        }

        #endregion

        /// <summary>
        /// Shuffles the first n elements with a Fisher–Yates pass, consuming n-1 numbers. For
        /// example, with n=3 it calls Next(3) for position 2, then Next(2) for position 1.
        /// </summary>
        private void RandomizeArray(int[] array, int numberOfElementsToRandomize)
        {
            for (var i = numberOfElementsToRandomize - 1; i > 0; i--)
            {
                var randomNumber = Next(i + 1);
                var valueA = array[randomNumber];
                var valueB = array[i];
                array[randomNumber] = valueB;
                array[i] = valueA;
            }
        }

        /// <summary>
        /// Picks a start offset r in 0..n-1 and writes r, r+1, … wrapping at n into the first n
        /// positions. For example, n=4 and r=2 give [2, 3, 0, 1]. An offset of 0 leaves the array
        /// as it is.
        /// </summary>
        private void RotateArray(int[] array, int numberOfElementsToRotate)
        {
            var randomNumber = Next(numberOfElementsToRotate);
            if (randomNumber <= 0)
            {
                return;
            }
            for (var i = 0; i < numberOfElementsToRotate; i++)
            {
                array[i] = randomNumber;
                randomNumber = (randomNumber + 1)%numberOfElementsToRotate;
            }
        }

        /// <summary>
        /// Returns the first child, walking along siblings, whose block type is Order.
        /// </summary>
        private static IOrderBlock FindOrderBlock(IOrderedBlock blockToOrder)
        {
            var b = blockToOrder.FirstChildElement;
            while (b.BlockType != BlockType.Order)
            {
                b = b.NextSiblingElement;
            }
            return b as IOrderBlock;
        }

        /// <summary>
        /// Builds the answer code held at each position: by default index+1, so code 1 is at index
        /// 0, unless the caller passes codes. It then orders by the source the order block names.
        /// AnswerOrder reads OrderedAnswers stored under the question's runtime id plus "-m", and
        /// RandomOrder reads the DisplayOrder stored under the plain id.
        /// </summary>
        private void OrderArray(IOrderedBlock blockToOrder, int[] array, int numberOfElementsToOrder,
            IEnumerable<int> originalValues)
        {
            int[] originalValueArray;
            if (originalValues == null)
            {
                originalValueArray = (int[])array.Clone();
                for (int x = 0; x < originalValueArray.Length; x++)
                {
                    originalValueArray[x]++;
                }
            }
            else
            {
                originalValueArray = originalValues.ToArray();
            }

            var orderBlock = FindOrderBlock(blockToOrder);
            switch (orderBlock.OrderReferenceType)
            {
                case OrderReferenceType.OrderFromArray:
                    OrderArrayFromArray(blockToOrder, orderBlock, array, numberOfElementsToOrder, originalValueArray);
                    break;
                case OrderReferenceType.AnswerOrder:
                    OrderArrayFromOrderString(orderBlock, array, numberOfElementsToOrder, originalValueArray,
                        data => data.OrderedAnswers, "-m");
                    break;
                case OrderReferenceType.RandomOrder:
                    OrderArrayFromOrderString(orderBlock, array, numberOfElementsToOrder, originalValueArray,
                        data => data.DisplayOrder);
                    break;
            }
        }

        /// <summary>
        /// Orders categories alphabetically by their trimmed text. The question is found in the
        /// current language; for a matrix, its question argument supplies the number.
        /// </summary>
        public void OrderArrayFromSortedCategories(int[] array, IOrderedBlock blockToOrder, int numberOfElementsToOrder,
            IEnumerable<int> originalValues)
        {
            var evaluatorContext = ExecutionContext.GetExtension<IEvaluatorContext>();
            var ordered = new List<IResponseBlock>();
            string culture = string.Empty;

            IVariableValuesHelper variableValuesHelper = ExecutionContext.GetExtension<IVariableValuesHelper>();
            string currentLanguage = variableValuesHelper.CurrentLanguage;

            IQuestionBlock currentBlock = null;
              
            if (blockToOrder is IQuestionBlock) // normal question
            {
                currentBlock = _blockFinder.FindQuestionOrBaseQuestion(blockToOrder, ((QuestionBlock)blockToOrder).QuestionNumber,
                     currentLanguage, false);
            }
            else
            {  // Matrix question
                MatrixBlock matrix = (MatrixBlock)blockToOrder;
                int questionNumber = ((IQuestionNumberArgument)matrix.VariableOrQuestion).QuestionNumber;

                currentBlock = _blockFinder.FindQuestionOrBaseQuestion(blockToOrder, questionNumber,
                    currentLanguage, false);
            }

            var languageBlock = currentBlock.FindTypedParent<ILanguageBlock>();
            // The culture comes from the enclosing language block when it has a code, and
            // otherwise from the sort block's arguments.
            if (languageBlock != null && !String.IsNullOrWhiteSpace(languageBlock.LanguageCode))
            {
                culture = languageBlock.LanguageCode;
            }
            else
            {
                var sortBlock = _blockFinder.FindTypedChildBlock<ISortBlock>(blockToOrder);
                culture = sortBlock.Arguments.LanguageCode;
            }

            // Categories are collected only up to the first one flagged StopSort. That category
            // and the ones after it are left out of the sort and are appended afterwards in their
            // original order by OrderArrayFromControllingList.
            foreach (var cat in evaluatorContext.AllCategories(currentBlock.QuestionNumber, true))
            {
                if (cat.Options.HasFlag(QuestionnaireItemOptions.StopSort))
                {
                    break;
                }
                ordered.Add(cat);
            }

            // Collation comparer
            var comparer = StringComparer.Create(System.Globalization.CultureInfo.GetCultureInfo(culture), true);

            // Translated list
            var orderedStringValues =
                    ordered
                        .Select(rc => new { rc.ResponseCode, Text = rc.GetTrimmedText(_dynamicBlockFactory, evaluatorContext) })
                        .OrderBy(rc => rc.Text, comparer)
                        .Select(rc => rc.ResponseCode);

            var ints = orderedStringValues.ToList();

            OrderArrayFromControllingList(array, numberOfElementsToOrder, GetOriginalValueArray(array, originalValues), ints);
        }


        /// <summary>
        /// Reads elements 1..MaxIndex of the referenced variable as a list of answer codes and
        /// orders the array by that list.
        /// </summary>
        private void OrderArrayFromArray(IOrderedBlock blockToOrder, IOrderBlock orderBlock, int[] array,
            int numberOfElementsToOrder, int[] originalValues)
        {
            var variableTable = ExecutionContext.GetExtension<IVariableTable>();
            var variableIndex = (orderBlock.VariableOrQuestion as IVariableReferenceArgument).Index;
            var variable = variableTable.GetVariable(variableIndex, 0);
            var maxIndex = variable.MaxIndex;
            var ints = new List<int>();
            var evaluatorContext = ExecutionContext.GetExtension<IEvaluatorContext>();
            var variableType = evaluatorContext.GetVariableDefinition(variableIndex).VariableType;

            // For a text variable on a Codes question, each element's trimmed text is matched
            // case-insensitively against category texts to get its code. Unmatched elements are
            // skipped, and two categories with the same text make SingleOrDefault throw.
            if (variableType == VariableType.Text)
            {
                var questionBlock = blockToOrder as IQuestionBlock;
                if (questionBlock != null && questionBlock.QuestionType == QuickCodeQuestionType.Codes)
                {
                    var responseBlocks = evaluatorContext
                        .AllCategories(questionBlock.QuestionNumber, false)
                            .Select(rc => new { rc.ResponseCode, Text = rc.GetTrimmedText(_dynamicBlockFactory, evaluatorContext) }).ToList();

                    for (var i = 1; i <= maxIndex; i++)
                    {
                        var value = variable[i].Value.ToTrimmedString();
                        var responseBlock =
                            responseBlocks.SingleOrDefault(
                                rc => rc.Text.Equals(value, StringComparison.OrdinalIgnoreCase));
                        if (responseBlock != null)
                        {
                            ints.Add(responseBlock.ResponseCode);
                        }
                    }
                    OrderArrayFromControllingList(array, numberOfElementsToOrder, originalValues, ints);
                    return;
                }
            }

            for (var i = 1; i <= maxIndex; i++)
            {
                int value;
                // Otherwise each element is parsed as an integer code, and non-numeric elements
                // are skipped.
                if (Int32.TryParse(variable[i].Value.ToString(), out value))
                {
                    ints.Add(value);
                }
            }
            OrderArrayFromControllingList(array, numberOfElementsToOrder, originalValues, ints);
        }

        /// <summary>
        /// Throws when the id resolves to no question, that is, to a number of zero or less.
        /// </summary>
        private static int FindQuestionNumberById(IIdArgument id)
        {
            var questionNumber = id.GetQuestionNumber();
            if (questionNumber <= 0)
            {
                throw new InvalidOperationException(String.Format("Question not found: Q{{{0}}}", id));
            }
            return questionNumber;
        }

        /// <summary>
        /// Accepts either a question-number argument or an id argument; any other argument type
        /// throws NotSupportedException.
        /// </summary>
        private IQuestionBlock FindQuestionBlock(IOrderBlock blockToOrder)
        {
            int questionNumber;
            var variableOrQuestion = blockToOrder.VariableOrQuestion;

            var qnArg = variableOrQuestion as IQuestionNumberArgument;
            if (qnArg != null)
            {
                questionNumber = qnArg.QuestionNumber;
            }
            else
            {
                var idArg = variableOrQuestion as IIdArgument;
                if (idArg != null)
                {
                    questionNumber = FindQuestionNumberById(idArg);
                }
                else
                {
                    throw new NotSupportedException(String.Format("Unsupported argument type: {0}",
                        blockToOrder.VariableOrQuestion.ArgumentType));
                }
            }

            var block = _blockFinder.FindQuestion(blockToOrder, questionNumber, null, true);
            return block;
        }

        /// <summary>
        /// Orders by a comma-separated list of codes stored in the referenced question's interview
        /// data. When the data is missing or the string is empty, the array is left unchanged.
        /// </summary>
        private void OrderArrayFromOrderString(IOrderBlock blockToOrder, int[] array, int numberOfElementsToOrder,
            int[] originalValues, Func<IQuestionData, string> getCodes, string idSuffix = "")
        {
            var block = FindQuestionBlock(blockToOrder);

            var executingBlockContainer = ExecutionContext.GetExtension<IExecutingBlockContainer>();
            var id = executingBlockContainer.GetRuntimeId(block);

            var qDataHelper = ExecutionContext.GetExtension<IInterviewQuestionData>();
            var questionData = qDataHelper.Find(id + idSuffix);
            if (questionData == null)
            {
                return;
            }
            var order = getCodes(questionData);
            if (String.IsNullOrEmpty(order))
            {
                return;
            }
            var ints =
                order.Split(',').Select(s => int.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToList();
            OrderArrayFromControllingList(array, numberOfElementsToOrder, originalValues, ints);
        }

        /// <summary>
        /// Each code in the list is mapped to the first position whose original value equals it,
        /// and that position is placed in the next slot if it is still unplaced among the first n.
        /// Codes not found (-1), repeated, or beyond n are skipped, and the remaining positions are
        /// appended in their current order. For example, [0,1,2,3] with values [1,2,3,4] and list
        /// [3,1,9] becomes [2,0,1,3].
        /// </summary>
        private static void OrderArrayFromControllingList(int[] array, int numberOfElementsToOrder, int[] originalValues,
            IEnumerable<int> controllingList)
        {
            var originalCopy = new int[numberOfElementsToOrder];
            Array.Copy(array, originalCopy, numberOfElementsToOrder);

            var unordered = new List<int>(originalCopy);
            var index = 0;
            foreach (var i in controllingList)
            {
                var indexOfi = -1;
                for (var j = 0; j < originalValues.Length; j++)
                {
                    if (originalValues[j] != i)
                    {
                        continue;
                    }
                    indexOfi = j;
                    break;
                }
                if (!unordered.Contains(indexOfi))
                {
                    continue;
                }
                array[index++] = indexOfi;
                unordered.Remove(indexOfi);
            }
            foreach (var i in unordered)
            {
                array[index++] = i;
            }
        }

        private static int[] GetOriginalValueArray(int[] array, IEnumerable<int> originalValues)
        {
            // Without given codes, position i is taken to hold code i+1.
            var valuesEnumerable = originalValues ?? array.Select(x => x + 1);

            var originalValueArray = valuesEnumerable.ToArray();
            return originalValueArray;
        }

        public override void Detach(IExecutionContext owner)
        {
            base.Detach(owner);
            // Drops the cached position so that it is resolved again from the next owner.
            _position = null;
        }
    }
}
