using System;

namespace TordeRia.Nfield.InterviewEngine.Reflection
{
    /// <summary>Finds the engine's classes that carry an attribute.</summary>
    internal interface IClassScanner
    {
        void ScanAllClassAttributes<TAttribute>(Action<TAttribute, Type> action) where TAttribute : Attribute;
    }
}
