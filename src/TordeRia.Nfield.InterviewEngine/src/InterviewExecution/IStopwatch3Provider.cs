/*
 * Provider of double values: generate the next item, set or read the current value, keep a
 * settable history, and undo changes.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Interfaces;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IStopwatch3Provider
    {
        IEnumerable<double> History { get; set; }
        void UndoChange();
        double GenerateNextItem();
        void SetValue(double value);
        double CurrentValue { get; }
    }
}
