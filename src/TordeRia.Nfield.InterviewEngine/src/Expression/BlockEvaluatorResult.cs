using System.Globalization;
using System.Text;
using ProtoBuf;
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    /// <summary>
    /// A text result that is a block of the questionnaire (texts, buffers, styles); as text it is
    /// the text of its simple text blocks, in document order.
    /// </summary>
    [ProtoContract]
    internal class BlockEvaluatorResult : ExpressionEvaluatorResultBase, IBlockEvaluatorResult
    {
        /// <summary>
        /// Used by protobuf deserialization. Block stays null until deserialization sets it, and
        /// the dependency flag is not computed here.
        /// </summary>
        public BlockEvaluatorResult()
        {
        }

        public BlockEvaluatorResult(IBlock block)
        {
            Block = block;
            // Computed once from the tree at construction, so later edits to the block are not
            // reflected. A null block counts as not dependent.
            IsInterviewDependent = block != null && IsDynamicAndInterviewDependent(block);
        }

        /// <summary>
        /// Protobuf member numbers identify fields in the stored form. Changing one makes
        /// previously stored state unreadable.
        /// </summary>
        [ProtoMember(1)]
        public IBlock Block { get; private set; }

        /// <summary>
        /// Always defined, even when the block depends on the interview. Callers check
        /// IsInterviewDependent separately.
        /// </summary>
        public override bool IsDefined => true;

        public IBlockEvaluatorResult FinalizeBlock(IDynamicBlockFactory dynamicBlockFactory, IEvaluatorContext context)
        {
            // The copy is wrapped in a new result, so the dependency flag is recomputed from the
            // copied block.
            return new BlockEvaluatorResult(dynamicBlockFactory.CreateCopy(Block, context));
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            AppendText(Block, text);
            return text.ToString();
        }

        public override double ToDouble()
        {
            // Parsed with the invariant culture. "2.5" gives 2.5, while "1,5", empty text and
            // "abc" give 0.
            return double.TryParse(ToString().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        public override bool ToBoolean()
        {
            // Text that parses as 0 or does not parse is false. "3" is true.
            return ToDouble() != 0;
        }

        public override string JavaScriptRepresentation =>
            string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineText, ToString().Replace("'", "\\'"));

        private static bool IsDynamicAndInterviewDependent(IDocumentElement<IBlock> block)
        {
            // Stops at the first dependent dynamic text. Children of a dependent node are not
            // visited.
            if (block.Element is DynamicSimpleTextBlock dynamic && dynamic.IsInterviewDependent)
                return true;
            for (var child = block.FirstChild; child != null; child = child.NextSibling)
            {
                if (IsDynamicAndInterviewDependent(child))
                    return true;
            }
            return false;
        }

        private static void AppendText(IDocumentElement<IBlock> block, StringBuilder text)
        {
            // A null root or missing child adds nothing, so a result without a block prints as "".
            if (block == null)
                return;
            // A simple text block adds its own text, and its children are not visited.
            if (block.Element is ISimpleTextBlock simpleText)
            {
                text.Append(simpleText.Text);
                return;
            }
            for (var child = block.FirstChild; child != null; child = child.NextSibling)
            {
                AppendText(child, text);
            }
        }
    }

    /// <summary>
    /// The outcome of testing answer codes ("Q1 = 2"): true or false, keeping the codes it tested
    /// so a chained test can test them again.
    /// </summary>
    [ProtoContract]
    internal class CodeExpressionEvaluatorResult : ExpressionEvaluatorResultBase
    {
        /// <summary>
        /// Member numbers 1 and 2 are part of the stored form and must stay as they are.
        /// </summary>
        [ProtoMember(2)]
        private readonly bool _result;

        /// <summary>
        /// Used by protobuf deserialization. Until it runs, CurrentCodes is null and the result is
        /// false.
        /// </summary>
        public CodeExpressionEvaluatorResult()
        {
        }

        public CodeExpressionEvaluatorResult(IExpressionEvaluatorResult currentCodes, bool result)
        {
            CurrentCodes = currentCodes;
            _result = result;
        }

        [ProtoMember(1)]
        public IExpressionEvaluatorResult CurrentCodes { get; private set; }

        public override bool ToBoolean() => _result;

        public override double ToDouble() => _result ? 1 : 0;

        public override string ToString() => _result ? "1" : "0";

        public override string JavaScriptRepresentation =>
            string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineNumber, _result ? 1 : 0);
    }
}
