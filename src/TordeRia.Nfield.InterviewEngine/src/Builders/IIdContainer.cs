/*
 * Declares a holder that takes a script id and exposes it back.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IIdContainer
    {
        void AddScriptId(string id);

        String ScriptId { get; }
    }
}
