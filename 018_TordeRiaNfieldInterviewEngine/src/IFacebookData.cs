/*
 * Exposes a row count and string columns of data, fetched by index.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.InterviewEngine
{
    public interface IFacebookData
    {
        int Count { get; }

        IEnumerable<string> GetColumn(int index);
    }
}
