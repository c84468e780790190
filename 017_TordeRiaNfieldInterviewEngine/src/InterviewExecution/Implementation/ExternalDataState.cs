using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// Carries no fields; it exists as a state type that can be registered and serialized.
    /// </summary>
    [ProtoContract(AsReferenceDefault = true)]
    public class ExternalDataState : IState
    {
    }
}
