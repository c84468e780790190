/*
 * Marks a static method run with the resolver once its class's binding is accepted.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.DependencyInjection
{
    [AttributeUsage(AttributeTargets.Method)]
    internal class StaticInitMethodAttribute : Attribute
    {
        public StaticInitMethodAttribute()
        {
        }
    }
}
