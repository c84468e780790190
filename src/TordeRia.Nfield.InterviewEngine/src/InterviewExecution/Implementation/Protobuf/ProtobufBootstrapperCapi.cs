/*
 * Registers the protobuf-net model for the Capi engine state. IBlock and
 * ICategoryListReferenceBlock are mapped to BlockSurrogate and
 * CategoryListReferenceBlockSurrogate, then the shared types are added and the model is compiled.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf.Meta;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
    [Binding(typeof(IRequireBootstrap), AllowMultipleBindings = true)]
    [EngineStateHandling(EngineStateHandling.Capi)]
    internal class ProtobufBootstrapperCapi : ProtobufBootstrapperBase, IRequireBootstrap
    {
        public void Bootstrap()
        {
            // Returns at once when any bootstrapper has already run, because the guard flag is
            // shared across all of them.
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
