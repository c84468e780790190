/*
 * Declares rendering of the data map as an async stream of engine variables, read with await
 * foreach and cancellable by token.
 */
using Nfield.DataMap.EngineDataMap;
using System.Collections.Generic;
using System.Threading;

namespace TordeRia.Nfield.InterviewEngine.DataMap
{
    internal interface IDataMapRenderer
    {
        IAsyncEnumerable<EngineVariable> RenderDataMapAsync(CancellationToken canellationToken);
    }
}
