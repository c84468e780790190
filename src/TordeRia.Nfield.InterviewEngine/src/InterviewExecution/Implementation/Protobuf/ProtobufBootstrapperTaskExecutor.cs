/*
 * Registers the protobuf-net model for the TaskExecutor engine state. The block interfaces are
 * mapped to NullBlockSurrogate and NullCategoryListReferenceBlockSurrogate rather than the
 * surrogates the Capi and Web bootstrappers use. The shared types are then added and the model is
 * compiled.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf.Meta;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
    [Binding(typeof(IRequireBootstrap), AllowMultipleBindings = true)]
    [EngineStateHandling(EngineStateHandling.TaskExecutor)]
    internal class ProtobufBootstrapperTaskExecutor : ProtobufBootstrapperBase, IRequireBootstrap
    {
        public void Bootstrap()
        {
            // Because the guard is shared, these surrogates are registered only if this
            // bootstrapper runs first.
            if (!ShouldBootstrap()) return;

            // Add surrogates here
            RuntimeTypeModel.Default.Add(typeof(TordeRia.Nfield.InterviewEngine.QuickCode.IBlock), false)
                .SetSurrogate(typeof(NullBlockSurrogate));
            RuntimeTypeModel.Default.Add(typeof(TordeRia.Nfield.InterviewEngine.QuickCode.ICategoryListReferenceBlock), false)
                .SetSurrogate(typeof(NullCategoryListReferenceBlockSurrogate));

            AddSharedTypes();

            // Add all types before compiling
            RuntimeTypeModel.Default.CompileInPlace();
        }
    }
}
