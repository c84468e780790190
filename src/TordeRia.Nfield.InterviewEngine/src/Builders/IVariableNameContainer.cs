/*
 * Declares a holder that takes a variable name and exposes it back.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IVariableNameContainer
    {
        void AddVariableName(String name);

        String VariableName { get; }
    }
}
