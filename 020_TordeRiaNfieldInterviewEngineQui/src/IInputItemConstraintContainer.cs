/*
 * A compound block that owns input item constraints, which can be enumerated together or fetched
 * one by one by type as a class-typed TConstraint.
 */
using System.Collections.Generic;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IInputItemConstraintContainer : ICompoundBlock
    {
        IEnumerable<IInputItemConstraint> Constraints { get; }
        TConstraint GetConstraint<TConstraint>(InputItemConstraintType constraintType) where TConstraint:class, IInputItemConstraint;
    }
}
