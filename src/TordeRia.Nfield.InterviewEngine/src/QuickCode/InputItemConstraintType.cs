/*
 * Kinds of constraint that IInputItemConstraint reports, which are also the key passed to
 * GetConstraint.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public enum InputItemConstraintType
    {
        None,
        ScaleDefinition,
        Minimum,
        Maximum,
        Range,
        RenderingDirective,
        RenderingOptions
    }
}
