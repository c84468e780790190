/*
 * Resolves the arguments of script blocks (question numbers, IDs, form items, variables and
 * expressions) for renderers, reading and writing interview data through extensions taken from the
 * execution context. Question arguments are resolved to an input item, then to its runtime ID,
 * which is the key for question data in IInterviewQuestionData; missing data can be created
 * through the renderer registered for the question type. Variable writes go through
 * IVariableValuesHelper, and a marker value is stored instead whenever a value or array index
 * depends on the running interview. Expressions are evaluated by the injected evaluator against
 * the IEvaluatorContext of the current context.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
  /// <summary>
  /// Registered as a singleton, so it keeps no per-interview state; everything that varies comes
  /// from the execution context passed to each call.
  /// </summary>
  [Binding(typeof(IArgumentHelper), Behavior = BindingBehavior.Singleton)]
  internal class ArgumentHelper : IArgumentHelper
  {
    private readonly IBlockFinder _blockFinder;
    private readonly IExpressionEvaluator _expressionEvaluator;

    private readonly IBlockRendererRegistry _blockRendererRegistry;

    private readonly IDynamicBlockFactory _dynamicBlockFactory;

    public ArgumentHelper(IBlockFinder blockFinder
      , IExpressionEvaluator expressionEvaluator
      , IBlockRendererRegistry blockRendererRegistry
      , IDynamicBlockFactory dynamicBlockFactory)
    {
      Ensure.ArgumentNotNull(blockFinder, "blockFinder");
      Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
      Ensure.ArgumentNotNull(blockRendererRegistry, "blockRendererRegistry");
      Ensure.ArgumentNotNull(dynamicBlockFactory, "dynamicBlockFactory");

      _blockFinder = blockFinder;
      _expressionEvaluator = expressionEvaluator;
      _blockRendererRegistry = blockRendererRegistry;
      _dynamicBlockFactory = dynamicBlockFactory;
    }

    #region SetValue

    /// <summary>
    /// Variables are written directly; any other argument type is resolved to its question data,
    /// which is created when absent so the write always has a target.
    /// </summary>
    public void SetArgumentValue(IBlock block, IExecutionContext context, IArgument argument, double value)
    {
      if (argument.ArgumentType == ArgumentType.Variable)
      {
        SetVariableArgumentValue(context, argument as IVariableReferenceArgument, value);
      }
      else
      {
        SetDataArgumentValue(block, context, argument, value);
      }
    }

    private void SetDataArgumentValue(IBlock block, IExecutionContext context, IArgument argument, double value)
    {
      // Passing the current change history lets the question data record this write.
      var position = context.GetExtension<IPosition>();
      GetQuestionData(block, context, argument, true)
        .SetValue(value, position.Current.ChangeHistory);
    }

    /// <summary>
    /// Writes one array element of a variable, picking the element by evaluating the argument's
    /// array index expression.
    /// </summary>
    private void SetVariableArgumentValue(IExecutionContext context, IVariableReferenceArgument variable, object value)
    {
      var evaluatorContext = context.GetExtension<IEvaluatorContext>();
      var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
      IExpressionEvaluatorResult expressionResult = _expressionEvaluator.EvaluateArrayIndex(variable.ArrayIndex, evaluatorContext);
      // A null result means no index was given, so the first element (1) is used.
      int index = (int)(expressionResult == null ? 1 : expressionResult.ToDouble());

      if (context.IsStopwatch3(variable.Index, index))
      {
        // Anything that is not a double, such as a string, becomes 0 here, so the stopwatch
        // variable always holds a number.
        double doubleValue = (value as double?).GetValueOrDefault();
        context.Stopwatch3 = doubleValue;
        value = doubleValue;
      }

      variableValuesHelper.SetVariableValue(variable.Index, index, value);

      // When the index itself depends on the interview, every later element is marked as well. For
      // example, with an array length of 5 and index 2, elements 3, 4 and 5 get the marker.
      if (expressionResult != null && expressionResult.IsInterviewDependent)
      {
        IVariableDefinition variableDefinition = evaluatorContext.GetVariableDefinition(variable.Index);
        index += 1;
        for (; index <= variableDefinition.ArrayLength; index++)
        {
          variableValuesHelper.SetVariableValue(variable.Index, index, Variable.InterviewDependentValue);
        }
      }
    }

    /// <summary>
    /// Returns null for argument types not listed, which GetQuestionData treats as an unknown item.
    /// </summary>
    private IInputItem FindInputItem(IBlock block, IArgument argument, IExecutionContext context)
    {
      switch (argument.ArgumentType)
      {
        case ArgumentType.QuestionFormItem:
          return FindInputItem(block, argument as IQuestionFormItemArgument, context);

        case ArgumentType.Variable:
          return FindInputItem(block, argument as IVariableReferenceArgument, context);

        case ArgumentType.Id:
          return FindInputItem(block, argument as IIdArgument);

        case ArgumentType.QuestionNumber:
          return FindInputItem(block, argument as IQuestionNumberArgument);

        default:
          return null;
      }
    }

    private IInputItem FindInputItem(IBlock block, IQuestionNumberArgument question)
    {
      // A form question has no answer of its own, so it is redirected to its first form item.
      IInputItem inputItem = _blockFinder.FindQuestion(block, question.GetQuestionNumber(), null, true);
      if (inputItem != null && inputItem.QuestionType == QuickCodeQuestionType.Form)
      {
        inputItem = _blockFinder.FindQuestionFormItem(block, question.GetQuestionNumber(), 1);
      }
      return inputItem;
    }

    private IInputItem FindInputItem(IBlock block, IIdArgument idArgument)
    {
      int questionNumber = idArgument.GetQuestionNumber();
      // Zero or negative numbers mean the ID did not resolve to a question.
      if (questionNumber <= 0)
      {
        throw new System.InvalidOperationException(string.Format("Question not found: Q{{{0}}}", idArgument));
      }
      return _blockFinder.FindQuestion(block, questionNumber, null, false);
    }

    private IInputItem FindInputItem(IBlock block, IQuestionFormItemArgument formItem, IExecutionContext context)
    {
      var evaluatorContext = context.GetExtension<IEvaluatorContext>();
      // The form item reference is an expression, so it is evaluated and rounded to pick the item.
      var formItemReferenceResult = _expressionEvaluator.EvaluateArgument(formItem.FormItemReference, evaluatorContext);

      int questionNumber = formItem.GetQuestionNumber();
      return _blockFinder.FindQuestionFormItem(block, questionNumber, formItemReferenceResult.ToRoundedInt32());
    }

    private static IInputItem FindInputItem(IBlock block, IVariableReferenceArgument variableReference, IExecutionContext context)
    {
      throw new System.NotImplementedException("Not implemented variable reference");
    }

    #endregion

    #region GetValue

    /// <summary>
    /// Evaluates an argument and stores it in a variable, storing the interview-dependent marker
    /// when the value cannot be known yet.
    /// </summary>
    public void SetVariableValue(IExecutionContext context, IVariableReferenceArgument variable, IArgument value)
    {
      bool IsInterviewDependent(IBlock block)
      {
        return block.FindElement<ISimpleTextBlock>(f => f is DynamicSimpleTextBlock d && d.IsInterviewDependent) != null;
      }

      bool IsCategoryText(IBlockEvaluatorResult block)
      {
        return (block.Block.Parent?.Element.BlockType == BlockType.Response);
      }

      // In data map mode, an item inside a repeat with randomized order has no fixed value, so it
      // is treated as interview dependent.
      bool IsDataMapAndInRandomizedRepeat(IExecutionContext i)
      {
        if (i.EngineMode.Equals(EngineMode.DataMap))
        {
          if (i.CurrentBlock.Parent is IRepeatBlock b)
          {
            return b.Options == QuestionnaireItemOptions.RandomizeOrder;
          }
        }
        return false;
      }

      var evaluatorContext = context.GetExtension<IEvaluatorContext>();

      var variableType = evaluatorContext.GetVariableDefinition(variable.Index).VariableType;

      var expressionValue = _expressionEvaluator.EvaluateArgument(value, evaluatorContext);

      if (expressionValue.IsInterviewDependent || IsDataMapAndInRandomizedRepeat(context))
      {
        SetVariableArgumentValue(context, variable, Variable.InterviewDependentValue);
      }
      else
      {
        // Numeric variables store the evaluated double; other variables store either a copied
        // block or the value's text.
        if (variableType == VariableType.Numeric)
        {
          SetVariableArgumentValue(context, variable, expressionValue.ToDouble());
        }
        else
        {
          if (expressionValue is IBlockEvaluatorResult blockResult)
          {
            // A copy is stored so later changes to the evaluated block do not alter the variable.
            var block = _dynamicBlockFactory.CreateCopy(blockResult.Block, evaluatorContext);

            // While generating the data map, text with interview-dependent parts is stored as the
            // marker, but category texts (blocks under a Response) keep their block.
            if (evaluatorContext.IsGeneratingDataMap && IsInterviewDependent(block) && !IsCategoryText(blockResult))
            {
              SetVariableArgumentValue(context, variable, Variable.InterviewDependentValue);
            }
            else
            {
              SetVariableArgumentValue(context, variable, block);
            }
          }
          else
          {
            SetVariableArgumentValue(context, variable, expressionValue.ToString());
          }
        }
      }
    }

    public void SetVariableValue(IExecutionContext context, IVariableReferenceArgument variable, IEnumerable<object> values)
    {
      IVariableValuesHelper variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
      IVariableDefinition variableDefinition = context.Survey.Questionnaire.VariableTable[variable.Index];
      int arrayLength = variableDefinition.ArrayLength;
      // Elements are filled in order from index 1; values beyond the array length are ignored. For
      // example, five values into an array of length 3 set elements 1 to 3.
      int i = System.Math.Min(1, arrayLength);
      foreach (object value in values)
      {
        if (i > arrayLength)
        {
          return;
        }
        variableValuesHelper.SetVariableValue(variable.Index, i, value);
        i++;
      }
    }

    public void SetVariableValue(IExecutionContext context, IVariableReferenceArgument variable, object value)
    {
      SetVariableArgumentValue(context, variable, value);
    }

    public IQuestionData GetQuestionData(IBlock block, IExecutionContext context, IArgument question)
    {
      return GetQuestionData(block, context, question, false);
    }

    public IQuestionData GetOrCreateQuestionData(IBlock block, IExecutionContext context, IArgument argument)
    {
      return GetQuestionData(block, context, argument, true);
    }

    /// <summary>
    /// Use-button data lives under the question's runtime ID plus the "-ub" suffix, and is only
    /// looked up, never created.
    /// </summary>
    public IQuestionData GetUseButtonQuestionData(IBlock block, IExecutionContext context, IArgument argument)
    {
      var inputItem = FindInputItem(block, argument, context);
      
      var executinBlockContainer = context.GetExtension<IExecutingBlockContainer>();
      var runtimeId = executinBlockContainer.GetRuntimeId(inputItem);

      var interviewQuestionData = context.GetExtension<IInterviewQuestionData>();
      return interviewQuestionData.Find(runtimeId + "-ub");
    }

    /// <summary>
    /// Returns null when nothing is found and createIfNotFound is false; when it is true, the
    /// result is never null.
    /// </summary>
    private IQuestionData GetQuestionData(IBlock block, IExecutionContext context, IArgument argument, bool createIfNotFound)
    {
      IInputItem inputItem = FindInputItem(block, argument, context);

      var executinBlockContainer = context.GetExtension<IExecutingBlockContainer>();
      if (inputItem == null)
      {
        // An unresolved item gets a placeholder with no data, so writes can proceed without a real
        // question.
        return createIfNotFound ? new QuestionDataNoData("Unknown") : null;
      }

      string runtimeId = executinBlockContainer.GetRuntimeId(inputItem);
      var interviewQuestionData = context.GetExtension<IInterviewQuestionData>();

      IQuestionData questionData = interviewQuestionData.Find(runtimeId);
      // New data is built by the renderer for the question type, at the item's current record
      // position, and flagged as multiple when the item allows multiple answers.
      if (questionData == null && createIfNotFound)
      {
        IQuestionTypeInputItemRenderer inputItemRenderer = _blockRendererRegistry.GetRendererForQuestionType(inputItem.QuestionType);

        bool multiple = inputItem.Options.HasFlag(QuestionnaireItemOptions.MultipleAnswer);

        var position = context.GetExtension<IPosition>();
        IField recordPosition = executinBlockContainer.GetCurrentRecordPosition(inputItem);

        questionData = inputItemRenderer.CreateDataItem(runtimeId, recordPosition, inputItem.QuestionType, multiple);
        if (questionData != null)
        {
          interviewQuestionData.Add(questionData, position.Current.ChangeHistory);
        }
        else
        {
          // A placeholder is returned but not added, so a later lookup still finds no data.
          questionData = new QuestionDataNoData(runtimeId);
        }
      }
      return questionData;
    }

    #endregion GetValue

    #region GetArgumentCodes

    public IEnumerable<int> GetArgumentCodes(IBlock block, IExecutionContext context, IArgument argument, System.Func<string, int> idToCode)
    {
      if (argument.ArgumentType == ArgumentType.Expression)
      {
        var evaluatorContext = context.GetExtension<IEvaluatorContext>();
        return GetArgumentCodes(evaluatorContext, argument as IExpressionArgument, idToCode);
      }

      IQuestionData questionData = GetQuestionData(block, context, argument);

      // Returns a new list, so callers may change it without touching the stored codes; no data
      // gives an empty list.
      return questionData != null ? new List<int>(questionData.Codes) : new List<int>();
    }

    private IEnumerable<int> GetArgumentCodes(IEvaluatorContext context, IExpressionArgument expression, System.Func<string, int> idToCode)
    {
      IExpressionEvaluatorResult expressionResult = _expressionEvaluator.EvaluateExpression(expression.Expression, context);
      return expressionResult.GetValues(idToCode);
    }

    #endregion GetArgumentCodes

    #region GetArgumentExpressionValue

    public string GetArgumentValue(IEvaluatorContext evaluatorContext, IArgument argument)
    {
      IExpressionEvaluatorResult expressionResult = _expressionEvaluator.EvaluateArgument(argument, evaluatorContext);
      return expressionResult.ToString();
    }

    #endregion      

    #region GetIntegerArgumentExpressionValue

    public int GetRoundedIntegerArgumentValue(IEvaluatorContext evaluatorContext, IArgument argument)
    {
      IExpressionEvaluatorResult expressionResult = _expressionEvaluator.EvaluateArgument(argument, evaluatorContext);
      return expressionResult.ToRoundedInt32();
    }

    #endregion GetIntegerArgumentExpressionValue

    #region GetTextArgumentValue

    public string GetTextArgumentValue(IEvaluatorContext evaluatorContext, IArgument argument)
    {
      IExpressionEvaluatorResult expressionResult = _expressionEvaluator.EvaluateArgument(argument, evaluatorContext);

      // Block results are finalized before being turned into text, so their dynamic parts are
      // resolved.
      if (expressionResult is IBlockEvaluatorResult blockResult)
      {
        IBlock finalizedBlock = blockResult.FinalizeBlock(_dynamicBlockFactory, evaluatorContext).Block;
        return finalizedBlock.ToString();
      }
      return expressionResult.ToString();
    }

    #endregion GetTextArgumentValue
  }
}
