/*
 * Declares a variable with an object value, its own index, and an int indexer that gets or sets
 * other IVariable elements.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IVariable
    {
        object Value { get; }
        IVariable this[int index] { get; set; }
        int Index { get; }
    }
}
