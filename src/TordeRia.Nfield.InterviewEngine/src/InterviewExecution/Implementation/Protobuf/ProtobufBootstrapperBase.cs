/*
 * Holds the protobuf-net registrations common to every engine mode and a once-only guard for them.
 * Each mode-specific bootstrapper calls ShouldBootstrap and registers its own block surrogates. It
 * then calls AddSharedTypes and compiles RuntimeTypeModel.Default.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using TordeRia.Nfield.InterviewEngine.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine.Helpers;
    using ProtoBuf.Meta;

    internal class ProtobufBootstrapperBase
    {
        /// <summary>
        /// Static in this base class, so one flag covers all subclasses: after any bootstrapper
        /// runs, the others return early.
        /// </summary>
        private static bool _bootstrapped;

        protected ProtobufBootstrapperBase()
        {
        }

        protected static bool ShouldBootstrap()
        {
            var shouldBootstrap = !_bootstrapped;
            // Set on the first call, so only that call gets true.
            _bootstrapped = true;

            return shouldBootstrap;
        }

        protected static void AddSharedTypes()
        {
            // The false argument registers each type without default behaviour, leaving its
            // serialization to the surrogate.
            RuntimeTypeModel.Default.Add(typeof(DateTimeHolder), false).SetSurrogate(typeof(DateTimeSurrogate));
            RuntimeTypeModel.Default.Add(typeof(Stack<IChange>), false).SetSurrogate(typeof(StackSurrogate<IChange>));
            RuntimeTypeModel.Default.Add(typeof(Stack<NavigationHistoryState.Entry>), false)
                .SetSurrogate(typeof(StackSurrogate<NavigationHistoryState.Entry>));
            RuntimeTypeModel.Default.Add(typeof(Stack<PositionItem>), false).SetSurrogate(typeof(StackSurrogate<PositionItem>));
            RuntimeTypeModel.Default.Add(typeof(Queue<string>), false).SetSurrogate(typeof(QueueSurrogate<string>));
            RuntimeTypeModel.Default.Add(typeof(IField), false).SetSurrogate(typeof(FieldSurrogate));
            RuntimeTypeModel.Default.Add(typeof(Style), false).SetSurrogate(typeof(StyleSurrogate));
            RuntimeTypeModel.Default.Add(typeof(IArgument), false).SetSurrogate(typeof(ArgumentSurrogate));
            RuntimeTypeModel.Default.Add(typeof(IVariable), false).SetSurrogate(typeof(VariableSurrogate));

            var executingBlockType = RuntimeTypeModel.Default.Add(typeof (IExecutingBlock), true);
            // AsReferenceDefault tracks object identity, so a block referenced in several places
            // is written once and restored as one instance.
            executingBlockType.AsReferenceDefault = true;
            // Field number 1000 identifies ExecutingBlock in stored data; changing it stops
            // earlier data from reading as that subtype.
            executingBlockType.AddSubType(1000, typeof (ExecutingBlock));
        }
    }
}
