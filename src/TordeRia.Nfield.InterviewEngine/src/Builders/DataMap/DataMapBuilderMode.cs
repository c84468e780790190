/*
 * Flag set of builder modes. All equals 7, the scope bits 1, 2 and 4 combined.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.Builders.DataMap
{
    [Flags]
    internal enum DataMapBuilderMode
    {
        None = 0,
        InterviewDependentScope = 1,
        UnreachableScope = 2,
        ButtonScope = 4,
        All = 7
    }
}
