/*
 * Exposes a Count and string sequences fetched by integer index through GetColumn.
 */
using System.Collections;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine
{
    public interface IExternalData
    {
        int Count { get; }
        IEnumerable<string> GetColumn(int index);
    }
}
