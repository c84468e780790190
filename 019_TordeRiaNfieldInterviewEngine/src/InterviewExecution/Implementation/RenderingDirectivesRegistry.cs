namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System.Collections.Generic;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine.QuickCode;

    /// <summary>
    /// Registry of rendering directives
    /// </summary>
    [Binding(typeof(System.ServiceModel.IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal sealed class RenderingDirectivesRegistry : Interfaces.IRenderingDirectivesRegistry, System.ServiceModel.IExtension<ExecutionContext>
    {
        private readonly IChangeFactory _changeFactory;

        /// <summary>
        /// The registered directives
        /// </summary>
        private readonly System.Collections.Generic.IDictionary<QuickCodeQuestionType, string> _registeredDirectives = new System.Collections.Generic.Dictionary<QuickCodeQuestionType, string>();

        /// <summary>
        /// The current context
        /// </summary>
        internal Interfaces.IExecutionContext ExecutionContext;

        /// <summary>
        /// The position
        /// </summary>
        private Interfaces.IPosition _position;

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderingDirectivesRegistry" /> class.
        /// </summary>
        /// <param name="changeFactory">The change factory.</param>
        public RenderingDirectivesRegistry(IChangeFactory changeFactory)
        {
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _changeFactory = changeFactory;
        }

        /// <summary>
        /// Resolved from the attached context on first use and then cached. ExecutionContext must
        /// already be set by Attach.
        /// </summary>
        private Interfaces.IPosition Position
        {
            get { return _position ?? (_position = this.ExecutionContext.GetExtension<Interfaces.IPosition>()); }
        }

        /// <summary>
        /// Registers the directive.
        /// </summary>
        /// <param name="questionType">Type of the question.</param>
        /// <param name="directive">The directive.</param>
        /// <param name="skipHistory">if set to <c>true</c> [skip history].</param>
        public void RegisterDirective(QuickCodeQuestionType questionType, string directive, bool skipHistory)
        {
            // Unless skipHistory is set, the directive being replaced is stored in the current
            // position's change history so an undo can put it back. If no directive was
            // registered, oldValue is null and the change carries null.
            if (!skipHistory)
            {
                string oldValue;
                _registeredDirectives.TryGetValue(questionType, out oldValue);

                var change = _changeFactory.CreateDefaultRenderingDirectiveChange(questionType, oldValue);
                var history = Position.Current.ChangeHistory;
                history.Add(change);
            }

            // The indexer overwrites any earlier directive for the same question type; registering
            // a type twice is not an error.
            _registeredDirectives[questionType] = directive;
        }

        /// <summary>
        /// Gets the default directive for question type.
        /// </summary>
        /// <param name="questionType">Type of the question.</param>
        /// <returns>
        /// The directive. If there is no directive for the give question type, <code>null</code> is returned.
        /// </returns>
        public string GetDefaultDirectiveForQuestionType(QuickCodeQuestionType questionType)
        {
            string directive;
            // An unregistered type yields null rather than throwing.
            _registeredDirectives.TryGetValue(questionType, out directive);
            return directive;
        }

        /// <summary>
        /// Only stores the owner. The Position lookup depends on it.
        /// </summary>
        public void Attach(ExecutionContext owner)
        {
            Ensure.ArgumentNotNull(owner, "owner");
            this.ExecutionContext = owner;
        }

        public void Detach(ExecutionContext owner)
        {
            this.ExecutionContext = null;
        }
    }
}
