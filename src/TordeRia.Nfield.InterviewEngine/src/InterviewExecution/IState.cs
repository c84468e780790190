using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// A piece of interview state that the state provider creates once per interview and saves
    /// with it; each kind is listed here so the saved state can be read back.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(1000, typeof(Implementation.AnswerHistoryState))]
    [ProtoInclude(1001, typeof(Implementation.ExecutingBlockContainerState))]
    [ProtoInclude(1002, typeof(Implementation.ExecutionContextState))]
    [ProtoInclude(1003, typeof(Implementation.ExternalDataState))]
    [ProtoInclude(1004, typeof(Implementation.InterviewAuditLogState))]
    [ProtoInclude(1005, typeof(Implementation.InterviewHandedOverRespondentDataState))]
    [ProtoInclude(1006, typeof(Implementation.InterviewQuestionDataState))]
    [ProtoInclude(1007, typeof(Implementation.InterviewRespondentDataState))]
    [ProtoInclude(1008, typeof(Implementation.LfqListState))]
    [ProtoInclude(1009, typeof(Implementation.LocalDateState))]
    [ProtoInclude(1010, typeof(Implementation.NavigationHistoryState))]
    [ProtoInclude(1011, typeof(Implementation.PositionState))]
    [ProtoInclude(1012, typeof(Implementation.RandomizerState))]
    [ProtoInclude(1013, typeof(Implementation.RenderingDirectivesRegistryState))]
    [ProtoInclude(1014, typeof(Implementation.RequestState))]
    [ProtoInclude(1015, typeof(Implementation.Stopwatch3State))]
    [ProtoInclude(1016, typeof(Implementation.StratificationState))]
    [ProtoInclude(1017, typeof(Implementation.VariableTableState))]
    internal interface IState
    {
    }
}
