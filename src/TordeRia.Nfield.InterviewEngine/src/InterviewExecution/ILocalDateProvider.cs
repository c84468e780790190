/*
 * Produces LocalDateItem values and keeps a settable history that can be undone.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface ILocalDateProvider
    {
        LocalDateItem GenerateNextItem();
        IEnumerable<LocalDateItem> History {get; set; }
        void UndoChange();
    }
}
