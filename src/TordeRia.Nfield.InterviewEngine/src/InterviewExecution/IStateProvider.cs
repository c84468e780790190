/*
 * Protobuf-net contract serialized by reference by default, handing out typed IState objects.
 */
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    [ProtoContract(AsReferenceDefault = true)]
    internal interface IStateProvider
    {
        T GetState<T>() where T : class, IState;
    }
}
