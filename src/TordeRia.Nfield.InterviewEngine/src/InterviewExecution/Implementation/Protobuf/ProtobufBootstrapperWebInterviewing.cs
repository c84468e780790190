/*
 * Registers the protobuf-net model for the Web engine state with the same block surrogates as the
 * Capi bootstrapper, then adds the shared types and compiles the model.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf.Meta;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
    [Binding(typeof(IRequireBootstrap), AllowMultipleBindings = true)]
    [EngineStateHandling(EngineStateHandling.Web)]
    internal class ProtobufBootstrapperWebInterviewing : ProtobufBootstrapperBase, IRequireBootstrap
    {
        public void Bootstrap()
        {
            // The shared guard means whichever bootstrapper runs first decides which block
            // surrogates are in the model.
            if (!ShouldBootstrap()) return;

            // Add surrogates here
            RuntimeTypeModel.Default.Add(typeof(TordeRia.Nfield.InterviewEngine.QuickCode.IBlock), false)
                .SetSurrogate(typeof(BlockSurrogate));
            RuntimeTypeModel.Default.Add(typeof(TordeRia.Nfield.InterviewEngine.QuickCode.ICategoryListReferenceBlock), false)
                .SetSurrogate(typeof(CategoryListReferenceBlockSurrogate));

            AddSharedTypes();

            // Add all types before compiling
            RuntimeTypeModel.Default.CompileInPlace();
        }
    }
}
