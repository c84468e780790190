/*
 * Removes up to chunkSize items from the front of a queue. For example, a queue of 5 with a chunk
 * size of 3 yields 3 items and then 2. A null queue or a chunk size of zero or less yields an
 * empty list.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Extensions
{
    public static class QueueExtensions
    {
        public static IEnumerable<string> Dequeue(this Queue<string> queue, int chunkSize)
        {
            var chunk = new List<string>();

            if (queue == null)
                return chunk;

            for (var i = 0; i < chunkSize && queue.Count > 0; i++)
            {
                chunk.Add(queue.Dequeue());
            }

            return chunk;
        }
    }
}
