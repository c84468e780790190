/*
 * Extension of an execution context that writes interview variables and records each write as an
 * undoable change. Attach stores the owning context. The position and variable table extensions
 * are fetched from it on first use and cached, and Detach clears the context and both caches. The
 * current language is read from the system language variable, and it is written to the language
 * variable and the system language variable, each only when it exists.
 */
using System.ServiceModel;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// Multiple bindings are allowed, so this is one of possibly several
    /// IExtension&lt;ExecutionContext&gt; registrations.
    /// </summary>
    [Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal sealed class VariableValuesHelper : IVariableValuesHelper, IExtension<ExecutionContext>
    {
        internal IExecutionContext _executionContext;
        IPosition _position;
        IVariableTable _variableTable;
        readonly IChangeFactory _changeFactory;

        public VariableValuesHelper(IChangeFactory changeFactory)
        {
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _changeFactory = changeFactory;
        }

        public void Attach(ExecutionContext owner)
        {
            _executionContext = owner;
        }

        public void Detach(ExecutionContext owner)
        {
            // The cached position and table are cleared too, so a later Attach to another context
            // fetches them again from that context.
            _executionContext = null;
            _position = null;
            _variableTable = null;
        }

        public void SetVariableValue(int index, int arrayIndex, object value)
        {
            // Sets the value first, then adds a change holding the returned variable to the
            // current position's change history, so that this write can be undone.
            var variable = VariableTable.SetValueByIndex(index, arrayIndex, value);
            Position.Current.ChangeHistory.Add(_changeFactory.CreateVariableChange(VariableTable, index, variable));
        }

        public string CurrentLanguage
        {
            get
            {
                string result = null;
                int variableIndex = _executionContext.Survey.Questionnaire.SystemLanguageVariableIndex;
                // An index of -1 means the questionnaire has no such variable, and the property
                // then returns null.
                if (variableIndex != -1)
                {
                    var evaluatorContext = _executionContext.GetExtension<IEvaluatorContext>();
                    // The value is read through the evaluator context extension rather than the
                    // cached variable table.
                    result = evaluatorContext.GetVariableValue(variableIndex).ToString();
                }

                return result;
            }
        }
        public void SetCurrentLanguage(string language)
        {
            // Both language variables are written at array index 0, and each write goes through
            // SetVariableValue, so it is recorded for undo.
            var variableIndex = _executionContext.Survey.Questionnaire.LanguageVariableIndex;
            if (variableIndex != -1)
            {
                SetVariableValue(variableIndex, 0, language);
            }

            variableIndex = _executionContext.Survey.Questionnaire.SystemLanguageVariableIndex;
            if (variableIndex != -1)
            {
                SetVariableValue(variableIndex, 0, language);
            }
        }

        /// <summary>
        /// Resolved on first use rather than in Attach, so Attach must have run before any read or
        /// write.
        /// </summary>
        IPosition Position
        {
            get { return _position ?? (_position = _executionContext.GetExtension<IPosition>()); }
        }

        IVariableTable VariableTable
        {
            get { return _variableTable ?? (_variableTable = _executionContext.GetExtension<IVariableTable>()); }
        }
    }
}
