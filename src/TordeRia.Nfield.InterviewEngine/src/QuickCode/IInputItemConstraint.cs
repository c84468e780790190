/*
 * A constraint reports only its type; a container, itself a compound block, lists its constraints
 * and fetches one by type, returned as a requested reference type.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    using StructuredDocuments;

    public interface IInputItemConstraint
    {
        InputItemConstraintType ConstraintType { get; }
    }

    public interface IInputItemConstraintContainer : ICompoundBlock
    {
        IEnumerable<IInputItemConstraint> Constraints { get; }

        TConstraint GetConstraint<TConstraint>(InputItemConstraintType constraintType)
            where TConstraint : class, IInputItemConstraint;
    }
}
