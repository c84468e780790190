using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Extensions
{
    public static class QueueExtensions
    {
        /// <summary>
        /// Removes a given number if items from the queue and returns them in a list
        /// </summary>
        public static IEnumerable<string> Dequeue(this Queue<string> queue, int chunkSize)
        {
            var chunkList = new List<string>();

            // A null queue gives an empty list instead of throwing.
            if (queue == null)
            {
                return chunkList;
            }

            // Stops at chunkSize or when the queue runs dry, so the list may be shorter; zero or
            // negative chunkSize takes nothing.
            for (var i = 0; i < chunkSize && queue.Count > 0; i++)
            {
                chunkList.Add(queue.Dequeue());
            }

            return chunkList;
        }
    }
}
