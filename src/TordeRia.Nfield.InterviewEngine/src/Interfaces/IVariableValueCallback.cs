/*
 * Declares a lookup of a variable's value by its name.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.Interfaces
{
    public interface IVariableValueCallback
    {
        String GetVariableValue(String variableName);
    }
}
