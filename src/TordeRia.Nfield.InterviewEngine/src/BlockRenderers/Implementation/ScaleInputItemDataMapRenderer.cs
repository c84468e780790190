/*
 * Builds the data map entries for a scale form item: it adds one category for each scale point,
 * then renders the item's child blocks in order. Each child is rendered by looking up the renderer
 * for its block type in the registry, so the children add their own data map entries after the
 * categories.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
  [DataMapQuestionInputItemRendererDefinition(QuickCodeQuestionType.Scale)]
  internal class ScaleInputItemDataMapRenderer : IQuestionTypeInputItemRenderer
  {
    private readonly IBlockRendererRegistry _blockRendererRegistry;

    public ScaleInputItemDataMapRenderer(IBlockRendererRegistry blockRendererRegistry)
    {
      _blockRendererRegistry = blockRendererRegistry;
    }

    public void RenderInputItems(IQuestionBlock block, IExecutionContext context)
    {
      throw new NotImplementedException();
    }

    public async Task RenderCompoundInputItemsAsync(IFormItemBlock block, IFormItemBlock baseBlock, IExecutionContext context, string javaScriptExpression, CancellationToken cancellationToken)
    {
      Ensure.ArgumentNotNull(block, "block");
      Ensure.ArgumentNotNull(baseBlock, "baseBlock");
      Ensure.ArgumentNotNull(context, "context");

      // The scale settings are read from baseBlock, so it must define a scale item.
      if (baseBlock.ItemDefinition.ItemType != QuickCodeQuestionType.Scale)
      {
        throw new ArgumentException("Invalid question type", "block");
      }

      var itemDefinitionBlock = baseBlock.GetConstraint<IScaleItemDefinitionBlock>(InputItemConstraintType.ScaleDefinition);
      var dataMapBuilder = context.GetExtension<IDataMapBuilder>();

      // Categories are numbered from 1 to the item count; for example, 5 scale items give codes 1
      // to 5, each with the same item spacing.
      foreach (int index in Enumerable.Range(1, itemDefinitionBlock.NumberOfItems.Value))
      {
        dataMapBuilder.AddCategory(index, null, QuestionnaireItemOptions.None)
          .SetItemSpacing(itemDefinitionBlock.ItemSpacing.Value)
          .BuildCategory();
      }

      // The first child is rendered and then each sibling after it, keeping document order.
      await HandleBlockAsync(block.FirstChild.Element, context, cancellationToken);

      var subBlock = block.FirstChild.NextSibling;
      while (subBlock != null)
      {
        await HandleBlockAsync(subBlock.Element, context, cancellationToken);
        subBlock = subBlock.NextSibling;
      }
    }

    public IQuestionData CreateDataItem(string id, IField recordPosition, QuickCodeQuestionType questionType, bool multiple)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// The renderer's result is passed on unchanged, and the loop above does not inspect it.
    /// </summary>
    private Task<bool> HandleBlockAsync(IBlock block, IExecutionContext context, CancellationToken cancellationToken)
    {
      var blockRenderer = _blockRendererRegistry.GetRendererForBlockType(block.BlockType);
      return blockRenderer.RenderAsync(block.Element, context, cancellationToken);
    }
  }
}
