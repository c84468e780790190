/*
 * Converts a Stack<T> to and from a list for protobuf-net; AddSharedTypes registers it for stacks
 * of IChange, navigation history entries and PositionItem.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
    [ProtoContract(AsReferenceDefault = true)]
    internal struct StackSurrogate<T>
    {
        [ProtoMember(1)]
        public IList<T> BackingStore { get; private set; }

        public StackSurrogate(Stack<T> stack) : this()
        {
            if (stack != null)
            {
                BackingStore = stack.ToList();
            }
        }

        [ProtoConverter]
        public static StackSurrogate<T> To(Stack<T> stack)
        {
            return new StackSurrogate<T>(stack);
        }

        [ProtoConverter]
        public static Stack<T> From(StackSurrogate<T> stackSurrogate)
        {
            if (stackSurrogate.BackingStore != null)
            {
                // ToList lists the stack top first, while new Stack pushes in list order, so
                // reversing keeps the top on top: pushes 1, 2, 3 are stored as [3, 2, 1] and
                // rebuilt with 3 on top.
                return new Stack<T>(stackSurrogate.BackingStore.Reverse());
            }

            return null;
        }
    }
}
