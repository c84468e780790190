namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// The name of the constraint
    /// </summary>
    public enum ConstraintName
    {
        /// <summary>
        /// Zero is the enum default, so an unset value reads as None rather than as a real
        /// constraint. Constraint.Name is a plain string, and matching it to these names is up to
        /// the consumer.
        /// </summary>
        None = 0,

        /// <summary>
        /// If more than one category in a list is checked and this one is see, show an error message.
        /// The <see cref="Constraint"/>.Value should be "true"
        /// </summary>
        Exclusive,

        /// <summary>
        /// When applied, the user must provide a value before progressing.
        /// The <see cref="Constraint">.Value</see> should be "'required' | 'optional'"
        /// </summary>
        Required,

        /// <summary>
        /// Applied to <see cref="Open"/> to constrain the data presented to the interview engine from the client.
        /// For some devices, this may also invoke a specific user interface, e.g. a phone keypad in SMS.
        /// The <see cref="Constraint">.Value</see> should be "'string'|'numeric'|'email'|'phone'"
        /// </summary>
        InputType,

        /// <summary>
        /// Applied to <see cref="Open"/>.  A hint to the client to and validation that the user should not enter more characters than this.
        /// The <see cref="Constraint">.Value</see> is a string value.
        /// </summary>
        InputLength,

        /// <summary>
        /// Applied to <see cref="Open"/> with a numeric answer.  Identifies the minimum allowable value for the input.
        /// This is inclusive, meaning that the value my be the same as the mininum.
        /// The <see cref="Constraint">.Value</see> is the string representation of a number e.g. "123.45"
        /// </summary>
        Minimum,

        /// <summary>
        /// Applied to <see cref="Open"/> with a numeric answer.  Identifies the maximum allowable value for the input.
        /// This is inclusive, meaning that the value my be the same as the maximum.
        /// The <see cref="Constraint">.Value</see> is the string representation of a number e.g. "123.45"
        /// </summary>
        Maximum,

        /// <summary>
        /// Applied to <see cref="Open"/>.  Identifies the minimum-maximum allowable range for the input in a single constraint,
        /// which saves the interview engine creating a Minimum and a Maximum constraint.
        /// This is inclusive, meaning that the value my be the same as either the mininum or maximum.
        /// The <see cref="Constraint">.Value</see> is a string representation in the format minimum..maximum e.g. "123.45..456.32"
        /// </summary>
        Range,

        /// <summary>
        /// Applied to <see cref="Open"/> with a numeric answer.  Identifies the maximum number of digits allowed after the decimal point.
        /// The <see cref="Constraint">.Value</see> is a string representation of a number e.g. "3"
        /// </summary>
        NumberOfDecimals,

        /// <summary>
        /// Applied to <see cref="Open"/> with a numeric answer.  Identifies the maximum number of allowable digits that may appear in the fractional part of the number (after the decimal point).
        /// The <see cref="Constraint">.Value</see> is a string representation of a number e.g. "3"
        /// </summary>
        FractionLength,

        /// <summary>
        /// Indicates that a given answer checkbox must be checked when another specific check box value has been checked.
        /// </summary>
        RequiredWhenChecked,

        /// <summary>
        /// Indicates that the check box can be clicked to continue after entering the open answer.
        /// The <see cref="Constraint">.Value</see> is not used in this constraint.
        /// </summary>
        UserButton,
    }
}
