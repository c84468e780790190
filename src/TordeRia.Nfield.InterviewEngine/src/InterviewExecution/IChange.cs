/*
 * Describes one undoable change to interview state. Changes are serialized polymorphically with
 * protobuf-net so that a list of them can be stored and restored. A change undoes itself against
 * an IExecutionContext, and it can match, look up and act on an equivalent entry in an
 * IChangeHistory.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// AsReferenceDefault makes protobuf-net restore a shared instance as a single object. Each
    /// ProtoInclude number tags one concrete change type in the stream, so reassigning a number
    /// would make stored states deserialize as a different type.
    /// </summary>
    [ProtoContract(AsReferenceDefault = true)]
    [ProtoInclude(1000, typeof(DefaultRenderingDirectiveChange))]
    [ProtoInclude(1001, typeof(OrderChange))]
    [ProtoInclude(1002, typeof(QuestionDataChange))]
    [ProtoInclude(1003, typeof(QuestionDataCodeChange))]
    [ProtoInclude(1004, typeof(QuestionDataOpenAnswerChange))]
    [ProtoInclude(1005, typeof(QuestionDataTextChange))]
    [ProtoInclude(1006, typeof(QuestionDataValueChange))]
    [ProtoInclude(1007, typeof(RandomNumberChange))]
    [ProtoInclude(1008, typeof(RepeatActivateChange))]
    [ProtoInclude(1009, typeof(RepeatDeactivateChange))]
    [ProtoInclude(1010, typeof(ScreenCountChange))]
    [ProtoInclude(1011, typeof(StylesChange))]
    [ProtoInclude(1012, typeof(SubroutineActivateChange))]
    [ProtoInclude(1013, typeof(SubroutineDeactivateChange))]
    [ProtoInclude(1014, typeof(TemplateChange))]
    [ProtoInclude(1015, typeof(VariableChange))]
    [ProtoInclude(1016, typeof(AnswerOrderChange))]
    [ProtoInclude(1017, typeof(LocalDateChange))]
    [ProtoInclude(1018, typeof(RecordingChange))]
    [ProtoInclude(1019, typeof(Stopwatch3Change))]
    [ProtoInclude(1021, typeof(LfqListChange))]
    [ProtoInclude(1022, typeof(GlobalOptionsChange))]
    [ProtoInclude(1023, typeof(RequestStateChange))]
    [ProtoInclude(1024, typeof(StratificationChange))]
    internal interface IChange
    {
        /// <summary>
        /// Undo is asynchronous and cancellable, and it acts on the context that is passed in.
        /// </summary>
        Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken);
        /// <summary>
        /// IsSameItem compares this change with another, FindSameItem searches a history for a
        /// match, and SameItemAction acts on that history; each implementation decides what counts
        /// as the same item.
        /// </summary>
        bool IsSameItem(IChange change);
        IChange FindSameItem(IChangeHistory changeHistory);
        void SameItemAction(IChangeHistory changeHistory);

        int ItemHash { get; }
    }
}
