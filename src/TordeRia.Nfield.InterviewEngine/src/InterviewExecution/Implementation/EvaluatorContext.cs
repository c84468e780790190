/*
 * Answers the lookups that expression evaluation makes against a running interview: variable
 * values, a question's answers, categories, form items, answer and display order, and random
 * numbers. Its collaborators are resolved from the owning execution context, and most are cached
 * after first use until Detach clears them. GetAnswer builds a runtime id for the referenced
 * question and reads answer data from one of two places. For a question in the current Block or
 * Matrix, the data comes from the respondent's answers. Otherwise it comes from the interview's
 * question data. The set of visible question numbers is built by AddVisibleQuestionsAsync, and
 * GetAnswer reads it when no respondent answers exist yet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

using BlockType = TordeRia.Nfield.InterviewEngine.QuickCode.BlockType;
using QuickCodeQuestionType = TordeRia.Nfield.InterviewEngine.QuickCode.QuickCodeQuestionType;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
  /// <summary>
  /// Registered as one of possibly several IExecutionContextExtension bindings, so it is attached
  /// to an execution context whose extensions it then resolves lazily.
  /// </summary>
  [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
  internal class EvaluatorContext :
    ExecutionContextExtensionBase<IEvaluatorContext>,
    IEvaluatorContext
  {
    private readonly IBlockRendererRegistry _blockRendererRegistry;
    private readonly IQuestionDataFactory _questionDataFactory;
    private readonly IResponseBlockControl _responseControl;
    private readonly IExpressionEvaluator _expressionEvaluator;

    /// <summary>
    /// These caches stay null until first use through their matching property, and most of them are
    /// reset by Detach.
    /// </summary>
    private IVariableTable _variableTable;
    private IExecutingBlockContainer _executingBlockContainer;
    private IInterviewQuestionData _interviewQuestionData;
    private IVariableValuesHelper _variableValuesHelper;
    private IExpressionEvaluateCounter _expressionEvaluateCounter;
    private IDataMapBuilder _dataMapBuilder;

    public EvaluatorContext(IBlockRendererRegistry blockRendererRegistry, IBlockFinder blockFinder, IQuestionDataFactory questionDataFactory,
      IResponseBlockControl responseControl, IExpressionEvaluator expressionEvaluator)
    {
      Ensure.ArgumentNotNull(blockRendererRegistry, nameof(blockRendererRegistry));
      Ensure.ArgumentNotNull(blockFinder, nameof(blockFinder));
      Ensure.ArgumentNotNull(questionDataFactory, nameof(questionDataFactory));
      Ensure.ArgumentNotNull(responseControl, nameof(responseControl));
      Ensure.ArgumentNotNull(expressionEvaluator, nameof(expressionEvaluator));
      _blockRendererRegistry = blockRendererRegistry;
      BlockFinder = blockFinder;
      _questionDataFactory = questionDataFactory;
      _responseControl = responseControl;
      _expressionEvaluator = expressionEvaluator;
      // The visible-question set starts empty, so GetAnswer treats every question as not visible
      // until AddVisibleQuestionsAsync fills it.
      _visibleQuestions = new HashSet<int>();
    }

    /// <summary>
    /// Resolved once from the execution context and reused; Detach resets it so the next owner's
    /// table is fetched.
    /// </summary>
    private IVariableTable VariableTable => _variableTable ?? (_variableTable = ExecutionContext.GetExtension<IVariableTable>());

    /// <summary>
    /// Not cached: the current position is fetched from the context on every access.
    /// </summary>
    private IPosition Position => ExecutionContext.GetExtension<IPosition>();

    private IExecutingBlockContainer ExecutingBlockContainer => _executingBlockContainer ?? (_executingBlockContainer = ExecutionContext.GetExtension<IExecutingBlockContainer>());

    private IInterviewQuestionData InterviewQuestionData => _interviewQuestionData ?? (_interviewQuestionData = ExecutionContext.GetExtension<IInterviewQuestionData>());

    private IVariableValuesHelper VariableValuesHelper => _variableValuesHelper ?? (_variableValuesHelper = ExecutionContext.GetExtension<IVariableValuesHelper>());

    private IDataMapBuilder DataMapBuilder => _dataMapBuilder ?? (_dataMapBuilder = ExecutionContext.GetExtension<IDataMapBuilder>());

    /// <summary>
    /// Exposed publicly and cached like the private lookups, but Detach leaves this cache in place.
    /// </summary>
    public IExpressionEvaluateCounter GetExpressionEvaluateCounter() => _expressionEvaluateCounter ?? (_expressionEvaluateCounter = ExecutionContext.GetExtension<IExpressionEvaluateCounter>());

    public object GetVariableValue(int variableIndex, int arrayIndex = 0)
    {
      // The context's third stopwatch is surfaced as a variable and is read live, not taken from
      // the variable table. Math.Round's default gives a whole number, with midpoints going to the
      // even neighbour, so 2.5 becomes 2.
      if (ExecutionContext.IsStopwatch3(variableIndex, arrayIndex))
        return Math.Round(ExecutionContext.Stopwatch3);

      IVariable value = VariableTable.GetVariable(variableIndex, arrayIndex);
      // A missing variable yields null rather than an exception.
      return value == null ? null : value.Value;
    }

    public object GetVariableValue(string variableName, int arrayIndex = 0)
    {
      IVariable value = VariableTable.GetVariable(variableName, arrayIndex);
      return value == null ? null : value.Value;
    }

    public IExpressionEvaluatorResult GetAnswer(int questionNumber, int index)
    {
      return this.GetAnswer(questionNumber, index, false);
    }

    /// <summary>
    /// Index -1 means the whole question. Form questions address one item by index, and other
    /// questions address the repetition given by index. When buttonAnswer is set, the answer of the
    /// question's use-button is read instead.
    /// </summary>
    public IExpressionEvaluatorResult GetAnswer(int questionNumber, int index, bool buttonAnswer)
    {
      string questionRuntimeId;
      IQuestionBlock questionBlock = this.BlockFinder.FindQuestion(this.ExecutionContext.CurrentBlock, questionNumber);
      // A Matrix parent is preferred over a plain Repeat parent when both exist.
      IRepeatBlock repeatBlock = questionBlock.FindTypedParent<IMatrixBlock>() ?? questionBlock.FindTypedParent<IRepeatBlock>();

      string fullQuestionNumber = this.ExecutingBlockContainer.GetRuntimeId(questionBlock);
      bool isFormQuestion = questionBlock.QuestionType == QuickCodeQuestionType.Form;
      bool isAlphaQuestion = questionBlock.QuestionType == QuickCodeQuestionType.Alpha;

      if (index == -1)
      {
        // The whole question is addressed, so the question's own runtime id is used unchanged.
        questionRuntimeId = fullQuestionNumber;
      }
      else if (isFormQuestion)
      {
        // The alpha flag is re-derived from the form item itself, because a form question can hold
        // items of different types. An item that is not found counts as non-alpha.
        IInputItem inputItem = this.BlockFinder.FindQuestionFormItem(this.ExecutionContext.CurrentBlock, questionNumber, index);
        isAlphaQuestion = inputItem != null && inputItem.QuestionType == QuickCodeQuestionType.Alpha;
        // For example, if the question's runtime id is P and index is 3, the item id is Pf3.
        questionRuntimeId = FormattableString.Invariant($"{fullQuestionNumber}f{index}");
      }
      else
      {
        string parentRepeatPrefix = string.Empty;
        if (repeatBlock?.Parent != null)
        {
          // Nested repeats are disambiguated by prefixing the id of the repeat's parent. For
          // example, parent id X, index 2 and question 5 give XR2Q5. Without a parent, the id is
          // just R2Q5.
          parentRepeatPrefix = this.ExecutingBlockContainer.GetRuntimeId(repeatBlock.Parent.Element);
        }
        questionRuntimeId = FormattableString.Invariant($"{parentRepeatPrefix}R{index}Q{questionNumber}");
      }
      if (buttonAnswer)
      {
        // Use-button answers are stored under the item id with a -ub suffix.
        questionRuntimeId = questionRuntimeId + "-ub";
      }

      IQuestionData questionData;
      // For a question in the same Block or Matrix as the current block, answers come from the
      // respondent-answers extension rather than stored interview data.
      if (this.ReferenceToQuestionInCurrentBlock(questionBlock))
      {
        if (repeatBlock != null)
        {
          IExecutingBlock executingBlock = this.ExecutingBlockContainer.GetExecutingBlock(repeatBlock.ExecutionId, false);
          // A repeat that has not started a repetition yet has no answer, so an empty result is
          // returned.
          if (executingBlock != null && executingBlock.CurrentRepetition == 0)
          {
            return new GeneralEvaluatorResult();
          }
        }

        IRespondentAnswers respondentAnswers = ExecutionContext.GetExtension<IRespondentAnswers>();
        // With no respondent answers available, the result depends on visibility. A question not
        // marked visible yields a result with null data. A visible one yields a JavaScript
        // question definition built on the lowercased runtime id.
        if (respondentAnswers.Answers == null)
        {
          if (!_visibleQuestions.Contains(questionNumber))
          {
            return new QuestionDataEvaluatorResult(null, questionNumber, questionRuntimeId, isAlphaQuestion);
          }

          string definition = string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineQuestion, questionRuntimeId.ToLowerInvariant());
          return new GeneralEvaluatorResult(definition);
        }

        // Codes questions are read as code data, and every other type is read as text. The answers
        // are looked up by the question's runtime id, even when questionRuntimeId names an item or
        // repetition.
        questionData = _questionDataFactory.CreateQuestionDataForInterviewData(questionRuntimeId,
          questionBlock.QuestionType == QuickCodeQuestionType.Codes ? QuestionDataType.Codes : QuestionDataType.Text, respondentAnswers.GetAnswersForSegment(fullQuestionNumber));
      }
      else
      {
        if (isFormQuestion && index == -1 && !buttonAnswer)
        {
          // A whole form question collects all of its items into one result instead of doing a
          // single lookup.
          return FormQuestionResult(questionNumber, questionRuntimeId);
        }

        questionData = InterviewQuestionData.Find(questionRuntimeId);
      }

      if (questionData == null && IsGeneratingDataMap)
      {
        // While a data map is being generated, missing data is flagged as interview dependent
        // rather than treated as an absent answer.
        return new QuestionDataEvaluatorResult(questionData, questionNumber, questionRuntimeId, isAlphaQuestion) { IsInterviewDependent = true };
      }

      return new QuestionDataEvaluatorResult(questionData, questionNumber, questionRuntimeId, isAlphaQuestion);
    }

    /// <summary>
    /// Item ids are numbered from 1, so slot 0 holds item f1. Items without stored data get an
    /// empty text placeholder, so the array never contains null.
    /// </summary>
    private IExpressionEvaluatorResult FormQuestionResult(int questionNumber, string fullQuestionNumber)
    {
      IQuestionData[] questionDataArray = new IQuestionData[NumberOfFormItems(questionNumber)];

      for (int index = 0; index < questionDataArray.Length; index++)
      {
        string runtimeId = FormattableString.Invariant($"{fullQuestionNumber}f{index + 1}");
        questionDataArray[index] = InterviewQuestionData.Find(runtimeId);
        if (questionDataArray[index] == null)
        {
          questionDataArray[index] = new QuestionDataText(runtimeId);
        }
      }
      return new FormQuestionEvaluatorResult(questionDataArray, questionNumber);
    }

    /// <summary>
    /// Counts only the direct FormItem children of the question. A question that is not found
    /// yields zero, which gives an empty array in FormQuestionResult.
    /// </summary>
    private int NumberOfFormItems(int questionNumber)
    {
      IQuestionBlock block = this.BlockFinder.FindQuestion(this.ExecutionContext.CurrentBlock, questionNumber);
      if (block == null)
        return 0;

      int result = 0;
      IDocumentElement<IBlock> child = block.FirstChild;
      while (child != null)
      {
        if (child.Element.BlockType == BlockType.FormItem)
          result++;
        child = child.NextSibling;
      }

      return result;
    }

    /// <summary>
    /// The search runs first on the question version for the current language. For a Language
    /// question with no hit, it retries on the language-neutral question, searching only its
    /// category list references.
    /// </summary>
    public IResponseBlock FindCategory(int questionNumber, int categoryReference)
    {
      IQuestionBlock questionBlock = this.BlockFinder.FindQuestionOrBaseQuestion(this.ExecutionContext.CurrentBlock, questionNumber, this.VariableValuesHelper.CurrentLanguage);
      if (questionBlock == null)
        return null;

      var result = FindCategory(questionBlock, categoryReference, false);
      if (result == null && questionBlock.QuestionType == QuickCodeQuestionType.Language)
      {
        questionBlock = this.BlockFinder.FindQuestionOrBaseQuestion(this.ExecutionContext.CurrentBlock, questionNumber);
        result = FindCategory(questionBlock, categoryReference, true);
      }
      return result;
    }

    public IResponseBlock FindCategory(int questionNumber, CategorySearchCriteria criteria)
    {
      IQuestionBlock questionBlock = this.BlockFinder.FindQuestionOrBaseQuestion(this.ExecutionContext.CurrentBlock, questionNumber, this.VariableValuesHelper.CurrentLanguage);
      if (questionBlock == null)
        return null;

      var result = FindCategory(questionBlock, criteria, false);
      if (result == null && questionBlock.QuestionType == QuickCodeQuestionType.Language)
      {
        questionBlock = this.BlockFinder.FindQuestionOrBaseQuestion(this.ExecutionContext.CurrentBlock, questionNumber);
        result = FindCategory(questionBlock, criteria, true);
      }
      return result;
    }

    /// <summary>
    /// When listsOnly is set, the holder's own categories are skipped, and only used lists of type
    /// CategoryListReference are searched. The first list that yields a match ends the search.
    /// </summary>
    private IResponseBlock FindCategory(ICategoryHolder categoryHolder, CategorySearchCriteria criteria, bool listsOnly)
    {
      var result = !listsOnly ? categoryHolder.FindCategory(criteria) : null;
      if (result == null)
      {
        foreach (ICategoryListReferenceBlock listBlockReference in categoryHolder.UsedLists)
        {
          if (listsOnly && listBlockReference.BlockType != BlockType.CategoryListReference)
            continue;
          result = FindCategory(listBlockReference, criteria);
          if (result != null)
            break;
        }
      }
      return result;
    }

    private IResponseBlock FindCategory(ICategoryListReferenceBlock listBlockReference, CategorySearchCriteria criteria)
    {
      // The list block is resolved through the renderer registered for list references. A
      // reference that resolves to no list gives null, and the search moves on to the next list.
      IListReferenceActivator renderer = (IListReferenceActivator)_blockRendererRegistry.GetRendererForBlockType(BlockType.CategoryListReference);
      IListBlock listBlock = renderer.Find(listBlockReference, this.ExecutionContext, true);

      return listBlock == null ? null : FindCategory(listBlock, criteria, false);
    }

    /// <summary>
    /// Same search as the criteria overload, keyed on a numeric category reference.
    /// </summary>
    private IResponseBlock FindCategory(ICategoryHolder categoryHolder, int categoryReference, bool listsOnly)
    {
      var result = !listsOnly ? categoryHolder.FindCategory(categoryReference) : null;
      if (result == null)
      {
        foreach (ICategoryListReferenceBlock listBlockReference in categoryHolder.UsedLists)
        {
          if (listsOnly && listBlockReference.BlockType != BlockType.CategoryListReference)
            continue;

          result = FindCategory(listBlockReference, categoryReference);
          if (result != null)
            break;
        }
      }
      return result;
    }

    private IResponseBlock FindCategory(ICategoryListReferenceBlock listBlockReference, int categoryReference)
    {
      IListReferenceActivator renderer = (IListReferenceActivator)_blockRendererRegistry.GetRendererForBlockType(BlockType.CategoryListReference);
      IListBlock listBlock = renderer.Find(listBlockReference, this.ExecutionContext, true);

      return listBlock == null ? null : FindCategory(listBlock, categoryReference, false);
    }

    /// <summary>
    /// Categories are gathered in child order, with referenced lists expanded where they occur. For
    /// Language questions, categories from the language-neutral question's CategoryListReference
    /// children are appended after the language-specific ones.
    /// </summary>
    public IEnumerable<IResponseBlock> AllCategories(int questionNumber, bool useLanguage)
    {
      IQuestionBlock questionBlock = this.BlockFinder.FindQuestionOrBaseQuestion(this.ExecutionContext.CurrentBlock, questionNumber,
                                                                                 useLanguage ? this.VariableValuesHelper.CurrentLanguage : null);
      if (questionBlock == null)
        return Enumerable.Empty<IResponseBlock>();

      List<IResponseBlock> result = new List<IResponseBlock>();
      GetCategoriesFromChildren(result, questionBlock.FirstChild, false, useLanguage);
      if (questionBlock.QuestionType == QuickCodeQuestionType.Language)
      {
        questionBlock = this.BlockFinder.FindQuestionOrBaseQuestion(this.ExecutionContext.CurrentBlock, questionNumber);
        GetCategoriesFromChildren(result, questionBlock.FirstChild, true, true);
      }
      return result;
    }

    /// <summary>
    /// Each FormItem child is mapped to its base item, and the base item's category number is
    /// returned. Items without a base item are left out, so the result can be shorter than the
    /// number of form items.
    /// </summary>
    public IEnumerable<int> AllFormItemNumbers(int questionNumber)
    {
      IQuestionBlock questionBlock = this.BlockFinder.FindQuestionOrBaseQuestion(this.ExecutionContext.CurrentBlock, questionNumber, this.VariableValuesHelper.CurrentLanguage);
      if (questionBlock == null)
        return Enumerable.Empty<int>();

      List<int> result = new List<int>();
      IDocumentElement<IBlock> child = questionBlock.FirstChild;
      while (child != null)
      {
        IBlock childBlock = child.Element;
        if (childBlock.BlockType == BlockType.FormItem)
        {
          var itemBlockReference = this.BlockFinder.FindBaseFormItemBlock((IFormItemBlock)childBlock);
          if (itemBlockReference != null)
          {
            result.Add(itemBlockReference.ItemDefinition.CategoryNumber);
          }
        }
        child = child.NextSibling;
      }

      return result;
    }

    public IVariableDefinition GetVariableDefinition(int variableIndex)
    {
      // Reads the questionnaire's static definition, not the runtime variable table that
      // GetVariableValue uses.
      return ExecutionContext.Survey.Questionnaire.VariableTable[variableIndex];
    }

    public IExecutingBlock CurrentRepeat => Position.CurrentRepeat;

    public IExpressionEvaluatorResult GetAnswerOrder(int questionNumber, int n)
    {
      // Answer order is stored under the question's runtime id with a -m suffix. A missing or
      // empty order, or n outside the range, yields a result holding null rather than an error.
      IQuestionData questionData = this.GetQuestionData(questionNumber, "-m");
      double? indexInString = null;
      if (!string.IsNullOrEmpty(questionData?.OrderedAnswers))
        indexInString = GetIndexInString(questionData.OrderedAnswers, n);

      return new DoubleExpressionEvaluatorResult(indexInString);
    }

    /// <summary>
    /// Unlike GetAnswerOrder, every missing case here throws, because the R operator requires a
    /// valid position.
    /// </summary>
    public IExpressionEvaluatorResult GetDisplayOrder(int questionNumber, int n)
    {

      IQuestionData questionData = this.GetQuestionData(questionNumber);
      if (questionData == null)
        throw new OdinException($"Unable to determine display order for question: {questionNumber}");

      if (string.IsNullOrEmpty(questionData.DisplayOrder))
        throw new OdinException("Illegal argument to 'R' operator: Question has no categories");

      double? result = GetIndexInString(questionData.DisplayOrder, n);
      if (result == null)
        throw new OdinException("Illegal argument to 'R' operator: Index out of range");

      return new DoubleExpressionEvaluatorResult(result);
    }

    public IExpressionEvaluatorResult GetRandomNumber(int maxValue)
    {
      // The randomizer comes from the context, so all random draws in an interview share its
      // sequence.
      int numberPickedByRandomizer = ExecutionContext.GetExtension<IRandomizer>().Next(maxValue);
      return new DoubleExpressionEvaluatorResult(numberPickedByRandomizer);
    }


    /// <summary>
    /// Resolves the question's runtime id, appends the optional suffix, and reads stored interview
    /// data. A question or entry that is not found gives null through InterviewQuestionData.Find.
    /// </summary>
    private IQuestionData GetQuestionData(int questionNumber, string idSuffix = "")
    {
      IQuestionBlock question = this.BlockFinder.FindQuestion(this.ExecutionContext.CurrentBlock, questionNumber);

      string questionRuntimeId = this.ExecutingBlockContainer.GetRuntimeId(question);
      IQuestionData questionData = InterviewQuestionData.Find(questionRuntimeId + idSuffix);

      return questionData;
    }

    /// <summary>
    /// Returns the n-th entry of a comma-separated list, counting from 1. For example, "3,1,2" with
    /// n=2 gives 1, and n=0 or n=4 gives null. int.Parse throws if the entry is not an integer.
    /// </summary>
    private static double? GetIndexInString(string valueString, int n)
    {
      string[] values = valueString.Split(',');

      if (n > 0 && n <= values.Length)
      {
        return int.Parse(values[n - 1], CultureInfo.InvariantCulture);
      }
      return null;
    }

    public void ClearVisibleQuestions()
    {
      _visibleQuestions.Clear();
    }

    /// <summary>
    /// Passes over the parent's children are repeated until a pass adds no new question number. Any
    /// evaluation in a later pass that reads this set through GetAnswer then sees numbers added
    /// earlier. The set only grows, and each extra pass needs at least one new number, so the loop
    /// ends.
    /// </summary>
    public async Task AddVisibleQuestionsAsync(ICompoundBlock parent, CancellationToken cancellationToken)
    {
      IExecuteOnChildren executeOnChildren = this.ExecutionContext.GetExtension<IExecuteOnChildren>();

      while (true)
      {
        bool questionAdded = false;
        await executeOnChildren.ExecuteAsync(parent, async block =>
        {
          if (block.Element.BlockType == BlockType.Question)
          {
            IQuestionBlock questionBlock = (IQuestionBlock)block.Element;
            bool shouldAddQuestion = await QuestionIsVisibleAsync(questionBlock, cancellationToken);
            if (shouldAddQuestion)
            {
              // HashSet.Add returns true only for a number not yet present, so a pass that finds
              // only known questions ends the loop.
              questionAdded |= _visibleQuestions.Add(questionBlock.QuestionNumber);
            }
          }
          return ChildExecuteResult.Continue;
        }, null, cancellationToken);
        if (!questionAdded)
          break;
      }
    }

    public bool QuestionIsVisibleInBlock(IQuestionBlock questionBlock)
    {
      return _visibleQuestions.Contains(questionBlock.QuestionNumber);
    }


    /// <summary>
    /// Set once in the constructor and used for every block lookup made by this context.
    /// </summary>
    public IBlockFinder BlockFinder { get; }

    public IInterviewContext InterviewContext => this.ExecutionContext;

    public IResponseBlock CurrentResponseBlock { get; set; }

    public void NotifyRepetition(bool usedInCategoryReference)
    {
      DataMapBuilder.NotifyRepetition(usedInCategoryReference);
    }

    public bool IgnoreTrackedVariables { get; set; }

    public bool IsTracked(string name)
    {
      // While IgnoreTrackedVariables is set, no variable is reported as tracked, whatever the data
      // map builder holds.
      return !IgnoreTrackedVariables && DataMapBuilder.IsTracked(name);
    }

    public bool HasMode(DataMapBuilderMode mode)
    {
      return DataMapBuilder.HasMode(mode);
    }

    public bool IsGeneratingDataMap
    {
      // Data-map generation is detected from the engine mode, not the builder. GetAnswer uses this
      // to mark missing answers as interview dependent.
      get { return ExecutionContext.EngineMode == EngineMode.DataMap; }
    }

    public IField GetFormItemField(int questionNumber, int formItemIndex)
    {
      IInputItem formItem = this.BlockFinder.FindQuestionFormItem(this.ExecutionContext.CurrentBlock, questionNumber, formItemIndex);
      return formItem.Field;
    }

    public bool TryGetQuestionNumberById(string questionId, out int questionNumber)
    {
      // Maps a question id to its number through the questionnaire's table. It returns false and
      // sets the number to zero when the id is unknown.
      return ExecutionContext.Survey.Questionnaire.QuestionIdToQuestionNumberMapping.TryGetValue(questionId, out questionNumber);
    }

    private async Task<bool> QuestionIsVisibleAsync(IQuestionBlock questionBlock, CancellationToken cancellationToken)
    {
      // Dummy and whitespace questions are never counted as visible, and questions other than
      // Codes are always counted as visible.
      if (questionBlock.IsDummy)
      {
        return false;
      }

      if (questionBlock.IsWhiteSpace)
      {
        return false;
      }

      if (questionBlock.QuestionType != QuickCodeQuestionType.Codes)
        return true;

      bool provenVisible = false;
      IFilterHelper responseFilter = this.ExecutionContext.GetExtension<IFilterHelper>();
      // The shared filter helper is reset before any response is tested, so state left from an
      // earlier check does not carry into this one.
      responseFilter.Clear();
      IExecuteOnChildren executeOnChildren = this.ExecutionContext.GetExtension<IExecuteOnChildren>();
      await executeOnChildren.ExecuteAsync(questionBlock, block =>
      {
        if (block.Element.BlockType == BlockType.Response)
        {
          IResponseBlock responseBlock = (IResponseBlock)block.Element;
          ControlItemType itemToDisplayType = _responseControl.ShouldDisplay(responseBlock, this.ExecutionContext);
          if (itemToDisplayType != ControlItemType.Exclude)
          {
            // A response counts only if it is not excluded and has a base response block. The
            // first such response returns Break and stops the scan.
            IResponseBlock checkedBlock = responseBlock.BaseResponseBlock;
            if (checkedBlock != null)
            {
              provenVisible = true;
            }
          }
        }
        return Task.FromResult<ChildExecuteResult>(provenVisible ? ChildExecuteResult.Break : ChildExecuteResult.Continue);
      }, null, cancellationToken);

      return provenVisible;
    }

    /// <summary>
    /// Resolves the referenced list and searches its direct children for a response with the given
    /// code.
    /// </summary>
    private IResponseBlock FindCategoryInListBlock(ICategoryListReferenceBlock listBlockReference, int id)
    {
      IListReferenceActivator renderer = (IListReferenceActivator)_blockRendererRegistry.GetRendererForBlockType(BlockType.CategoryListReference);
      IListBlock listBlock = renderer.Find(listBlockReference, this.ExecutionContext, true);

      if (listBlock == null)
        return null;

      IResponseBlock result = FindCategoryInChildren(listBlock.FirstChild, id, false);
      return result;
    }

    /// <summary>
    /// Walks siblings in order, matching responses by ResponseCode and descending into list
    /// references. In listsOnly mode, responses and UseCategoryListReference blocks are skipped,
    /// and only CategoryListReference blocks are followed.
    /// </summary>
    private IResponseBlock FindCategoryInChildren(IDocumentElement<IBlock> start, int id, bool listsOnly)
    {
      IDocumentElement<IBlock> child = start;
      while (child != null)
      {
        IBlock childBlock = child.Element;
        if (childBlock.BlockType == BlockType.Response && !listsOnly)
        {
          IResponseBlock responseBlock = (IResponseBlock)childBlock;
          if (responseBlock.ResponseCode == id)
          {
            return responseBlock;
          }
        }
        else if ((childBlock.BlockType == BlockType.CategoryListReference) || (!listsOnly && (childBlock.BlockType == BlockType.UseCategoryListReference)))
        {
          IResponseBlock result = FindCategoryInListBlock(childBlock as ICategoryListReferenceBlock, id);
          if (result != null)
          {
            return result;
          }
        }
        child = child.NextSibling;
      }

      return null;
    }

    private void GetCategoriesFromListBlock(IList<IResponseBlock> result, ICategoryListReferenceBlock listBlockReference, bool useLanguage)
    {
      IListReferenceActivator renderer = (IListReferenceActivator)_blockRendererRegistry.GetRendererForBlockType(BlockType.CategoryListReference);
      // The list is activated before its children are read and deactivated afterwards. That
      // pairing keeps each FindAndActivate matched by a Deactivate, and a list that is not found
      // is neither read nor deactivated.
      IListBlock listBlock = renderer.FindAndActivate(listBlockReference, this.ExecutionContext, useLanguage);
      if (listBlock == null)
      {
        return;
      }

      GetCategoriesFromChildren(result, listBlock.FirstChild, false, useLanguage);
      renderer.Deactivate(listBlock, this.ExecutionContext);
    }

    /// <summary>
    /// Appends to result rather than replacing it, so repeated calls accumulate categories in
    /// traversal order. The listsOnly flag filters children the same way as in
    /// FindCategoryInChildren.
    /// </summary>
    private void GetCategoriesFromChildren(IList<IResponseBlock> result, IDocumentElement<IBlock> start, bool listsOnly, bool useLanguage)
    {
      IDocumentElement<IBlock> child = start;
      while (child != null)
      {
        IBlock childBlock = child.Element;
        if (childBlock.BlockType == BlockType.Response && !listsOnly)
        {
          result.Add((IResponseBlock)childBlock);
        }
        else if ((childBlock.BlockType == BlockType.CategoryListReference) || (!listsOnly && (childBlock.BlockType == BlockType.UseCategoryListReference)))
        {
          GetCategoriesFromListBlock(result, childBlock as ICategoryListReferenceBlock, useLanguage);
        }
        child = child.NextSibling;
      }
    }

    /// <summary>
    /// Question numbers judged visible. ClearVisibleQuestions empties it, AddVisibleQuestionsAsync
    /// grows it, and GetAnswer and QuestionIsVisibleInBlock read it.
    /// </summary>
    internal HashSet<int> _visibleQuestions;

    private bool ReferenceToQuestionInCurrentBlock(IQuestionBlock referencedQuestion, BlockType blockType)
    {
      // Two questions share a level only when both resolve to the same non-null base block of the
      // given type, compared by reference.
      IBlock referencedQuestionLevel = BlockFinder.GetBaseLevel(referencedQuestion, blockType);
      return referencedQuestionLevel != null && referencedQuestionLevel == BlockFinder.GetBaseLevel(ExecutionContext.CurrentBlock, blockType);
    }

    private bool ReferenceToQuestionInCurrentBlock(IQuestionBlock referencedQuestion)
    {
      // True when the referenced question shares either the current Block or the current Matrix.
      return ReferenceToQuestionInCurrentBlock(referencedQuestion, BlockType.Block) || ReferenceToQuestionInCurrentBlock(referencedQuestion, BlockType.Matrix);
    }

    public override void Detach(IExecutionContext owner)
    {
      // These lazily resolved extensions are dropped so that nothing from the old owner is reused
      // after reattaching.
      _executingBlockContainer = null;
      _interviewQuestionData = null;
      _variableTable = null;
      _variableValuesHelper = null;

      base.Detach(owner);
    }

    public IResponseBlock FindUseButton(int questionNumber, int buttonResponseCode)
    {
      IQuestionBlock questionBlock = this.BlockFinder.FindQuestionOrBaseQuestion(this.ExecutionContext.CurrentBlock, questionNumber);
      if (questionBlock?.UseButtonsBlock == null)
        return null;
      // The button list's path comes from evaluating the block's list-reference argument with this
      // context. The matching button is then found by code in that list, including the lists it
      // uses.
      string buttonListPath = this._expressionEvaluator.EvaluateArgument(questionBlock.UseButtonsBlock.ListReferenceArgument, this).ToString();
      var categoryListBlock = this.BlockFinder.FindCategoryList(questionBlock, buttonListPath, null);
      return FindCategory(categoryListBlock, CategorySearchCriteria.ByCode(buttonResponseCode), false);
    }
  }
}
