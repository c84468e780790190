/*
 * A constraint on an input item, identified by its InputItemConstraintType.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IInputItemConstraint
    {
        InputItemConstraintType ConstraintType { get; }
    }
}
