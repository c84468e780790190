/*
 * Keeps the rendering directive registered for each question type and a set of global UI options,
 * both in serialized state. Unless history is skipped, each change first logs the previous value
 * in the current change history so it can be restored. A local directive, held only in a field,
 * overrides registered directives. CombineOptions merges option sets by key, with the second set's
 * entries winning.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal sealed class RenderingDirectivesRegistry : ExecutionContextExtensionBase<IRenderingDirectivesRegistry, RenderingDirectivesRegistryState>, IRenderingDirectivesRegistry
    {
        /// <summary>
        /// Treats two options as equal when their keys match, so that merging drops same-key
        /// duplicates.
        /// </summary>
        private sealed class KeyComparer : IEqualityComparer<UIOption>
        {
            public bool Equals(UIOption x, UIOption y)
            {
                return x.Key == y.Key;
            }

            public int GetHashCode(UIOption obj)
            {
                return obj.Key.GetHashCode();
            }
        }
        private static readonly KeyComparer _keyComparer = new KeyComparer();

        private readonly IChangeFactory _changeFactory;
        private IPosition _position;
        /// <summary>
        /// Not part of the state, so it is neither serialized nor logged in the change history.
        /// </summary>
        private string _localDirective;

        public RenderingDirectivesRegistry(IChangeFactory changeFactory)
        {
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _changeFactory = changeFactory;
        }

        private IPosition Position
        {
            get { return _position ?? (_position = this.ExecutionContext.GetExtension<IPosition>()); }
        }

        public void RegisterDirective(QuickCodeQuestionType questionType, string directive, bool skipHistory)
        {
            if (!skipHistory)
            {
                string oldDirective;
                // The old directive is null when none was registered for the type; the logged
                // change carries that null.
                State.RegisteredDirectives.TryGetValue(questionType, out oldDirective);
                var change = _changeFactory.CreateDefaultRenderingDirectiveChange(questionType, oldDirective);
                var changeHistory = Position.Current.ChangeHistory;
                changeHistory.Add(change);
            }
            State.RegisteredDirectives[questionType] = directive;
        }

        public string GetDirectiveForQuestionType(QuickCodeQuestionType questionType)
        {
            // A non-null local directive applies to every question type; otherwise the registered
            // one, or null, is returned.
            var localDirective = _localDirective;
            if (localDirective == null)
            {
                State.RegisteredDirectives.TryGetValue(questionType, out localDirective);
            }
            return localDirective;
        }

        public void SetLocalDirective(string directive)
        {
            _localDirective = directive;
        }

        public IEnumerable<UIOption> CombineWithGlobalOptions(IEnumerable<UIOption> options)
        {
            return CombineOptions(State.GlobalOptions, options);
        }

        public IEnumerable<UIOption> SetGlobalOptions(IEnumerable<UIOption> options, bool skipHistory)
        {
            if (!skipHistory)
            {
                var oldOptions = State.GlobalOptions;
                var change = _changeFactory.CreateGlobalOptionsChange(oldOptions);
                var changeHistory = Position.Current.ChangeHistory;
                changeHistory.Add(change);
            }
            // Returns the options just stored.
            return (State.GlobalOptions = options);
        }

        internal static IEnumerable<UIOption> CombineOptions(IEnumerable<UIOption> options1, IEnumerable<UIOption> options2)
        {
            if (options1 == null)
                return options2;
            if (options2 == null)
                return options1;
            // Union yields options2 first, so for each key its entry wins over the global one;
            // same-key entries within one set also collapse to their first.
            return options2.Union(options1, _keyComparer);
        }
    }
}
