/*
 * Block naming a variable or question argument and its order reference type.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IOrderBlock : IBlock
    {
        IArgument VariableOrQuestion { get; }

        OrderReferenceType OrderReferenceType { get; }
    }
}
