/*
 * Joins repeat, control and constraint-container contracts, adding transpose, a translation flag
 * and a try-pattern id lookup.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IMatrixBlock : IRepeatBlock, IControlBlock, IInputItemConstraintContainer
    {
        ITransposeTypeArgument Transpose { get; }

        bool IsTranslation { get; }

        bool TryGetId(out string id);
    }
}
