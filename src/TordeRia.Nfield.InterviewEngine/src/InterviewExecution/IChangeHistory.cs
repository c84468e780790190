/*
 * Keeps the sequence of IChange entries for an interview and undoes them asynchronously. It is
 * serialized through protobuf-net as ChangeHistory, under subtype tag 1000.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    [ProtoContract(AsReferenceDefault = true)]
    [ProtoInclude(1000, typeof(ChangeHistory))]
    internal interface IChangeHistory
    {
        void Add(IChange change);
        Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken);
        void RemoveLastRepeat();
        /// <summary>
        /// There are two separate lookups for a matching change: one in a dictionary and one in a
        /// change stack.
        /// </summary>
        IChange FindSameChangeInDictionary(IChange change);
        IChange FindSameChangeInChangeStack(IChange change);
        IChange LastActiveChange();
    }
}
