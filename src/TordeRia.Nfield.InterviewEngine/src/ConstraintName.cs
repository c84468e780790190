/*
 * Lists the kinds of constraint, such as required, exclusive, length, range and decimal limits.
 * None is the first member and the zero default.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Name of a constraint.
    /// </summary>
    public enum ConstraintName
    {
        None,
        Exclusive,
        Required,
        InputType,
        InputLength,
        Minimum,
        Maximum,
        Range,
        NumberOfDecimals,
        FractionLength,
        RequiredWhenChecked,
        UserButton,
        ValidCategory,
        NumberOfPossibleIterations,
    }
}
