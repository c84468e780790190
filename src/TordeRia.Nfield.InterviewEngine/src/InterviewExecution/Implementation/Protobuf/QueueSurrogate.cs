/*
 * Converts a Queue<T> to and from a list for protobuf-net, which AddSharedTypes registers for
 * Queue<string>.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
    [ProtoContract(AsReferenceDefault = true)]
    internal struct QueueSurrogate<T>
    {
        [ProtoMember(1)]
        public IList<T> BackingStore { get; private set; }

        public QueueSurrogate(Queue<T> queue) : this()
        {
            if (queue != null)
            {
                // ToList reads the queue front to back, and new Queue takes the list in that same
                // order, so dequeue order survives the round trip.
                BackingStore = queue.ToList();
            }
        }

        [ProtoConverter]
        public static QueueSurrogate<T> To(Queue<T> queue)
        {
            return new QueueSurrogate<T>(queue);
        }

        [ProtoConverter]
        public static Queue<T> From(QueueSurrogate<T> queueSurrogate)
        {
            if (queueSurrogate.BackingStore != null)
            {
                return new Queue<T>(queueSurrogate.BackingStore);
            }

            // A null queue produces a surrogate with no list, which converts back to null.
            return null;
        }
    }
}
