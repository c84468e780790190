/*
 * Defines two class attributes that tag a class with an engine mode or an engine state handling
 * value; the resolver rejects a tagged binding unless the engine's options match it.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.DependencyInjection
{
    [AttributeUsage(AttributeTargets.Class)]
    internal class EngineModeAttribute : Attribute
    {
        public EngineModeAttribute(EngineMode engineMode)
        {
            EngineMode = engineMode;
        }

        public EngineMode EngineMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    internal class EngineStateHandlingAttribute : Attribute
    {
        public EngineStateHandlingAttribute(EngineStateHandling engineStateHandling)
        {
            EngineStateHandling = engineStateHandling;
        }

        public EngineStateHandling EngineStateHandling { get; set; }
    }
}
