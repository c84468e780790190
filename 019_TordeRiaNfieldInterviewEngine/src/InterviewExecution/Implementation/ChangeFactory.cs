namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System.Collections.Generic;

    using DependencyInjection;
    using QuickCode;

    /// <summary>
    /// Stateless factory for the IChange objects kept in the change history; every method only
    /// wraps its arguments.
    /// </summary>
    [Binding(typeof(IChangeFactory), Behavior = BindingBehavior.Singleton)]
    internal class ChangeFactory : IChangeFactory
    {
        /// <summary>
        /// Creates an order change.
        /// </summary>
        /// <param name="repeatInstance">The repeat instance.</param>
        /// <param name="repetitionOrder">The repetition order.</param>
        /// <returns></returns>
        public IChange CreateOrderChange(
            IExecutingBlock repeatInstance,
            int repetitionOrder)
        {
            return new OrderChange(
                repeatInstance,
                repetitionOrder);
        }

        /// <summary>
        /// Creates a question data change.
        /// </summary>
        /// <param name="questionData">The question data.</param>
        /// <param name="removeData">If set to <c>true</c> [remove data].</param>
        /// <returns></returns>
        public IChange CreateQuestionDataChange(
            IQuestionData questionData,
            bool removeData)
        {
            return new QuestionDataChange(
                questionData,
                removeData);
        }

        /// <summary>
        /// Creates a question data category change.
        /// </summary>
        /// <param name="questionData">The question data.</param>
        /// <param name="code">The code.</param>
        /// <param name="removeCode">If set to <c>true</c> [remove code].</param>
        /// <returns></returns>
        public IChange CreateQuestionDataCodeChange(
            IQuestionData questionData,
            int code,
            bool removeCode)
        {
            return new QuestionDataCodeChange(
                questionData, 
                code, 
                removeCode);
        }

        /// <summary>
        /// Creates a question data open answer change.
        /// </summary>
        /// <param name="questionData">The question data.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public IChange CreateQuestionDataOpenAnswerChange(
            IQuestionData questionData,
            string id,
            string value)
        {
            return new QuestionDataOpenAnswerChange(
                questionData,
                id,
                value);
        }

        /// <summary>
        /// Creates a question data text change.
        /// </summary>
        /// <param name="questionData">The question data.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public IChange CreateQuestionDataTextChange(
            IQuestionData questionData,
            string value)
        {
            return new QuestionDataTextChange(
                questionData,
                value);
        }

        /// <summary>
        /// Creates a question data value change.
        /// </summary>
        /// <param name="questionData">The question data.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueValid">True if <paramref name="value"/> is a valid number.</param>
        /// <returns></returns>
        public IChange CreateQuestionDataValueChange(
            IQuestionData questionData,
            double value,
            bool valueValid)
        {
            return new QuestionDataValueChange(
                questionData,
                value,
                valueValid);
        }

        /// <summary>
        /// Creates a random number change.
        /// </summary>
        /// <param name="undoRandomNumber">The undo random number.</param>
        /// <param name="number">The value.</param>
        /// <returns></returns>
        public IChange CreateRandomNumberChange(
            IUndoRandomNumber undoRandomNumber,
            int number)
        {
            return new RandomNumberChange(
                undoRandomNumber,
                number);
        }

        /// <summary>
        /// Creates a repeat activate change.
        /// </summary>
        /// <param name="repeatInstance">The repeat instance.</param>
        /// <returns></returns>
        public IChange CreateRepeatActivateChange(
            IExecutingBlock repeatInstance)
        {
            return new RepeatActivateChange(repeatInstance);
        }

        /// <summary>
        /// Creates a repeat deactivate change.
        /// </summary>
        /// <param name="repeatInstance">The repeat instance.</param>
        /// <param name="repetitions">The repetitions.</param>
        /// <returns></returns>
        public IChange CreateRepeatDeactivateChange(
            IExecutingBlock repeatInstance,
            int[] repetitions)
        {
            return new RepeatDeactivateChange(
                repeatInstance,
                repetitions);
        }

        /// <summary>
        /// Creates the subroutine activate change.
        /// </summary>
        /// <param name="subroutineInstance">The subroutine instance.</param>
        /// <returns></returns>
        public IChange CreateSubroutineActivateChange(
            IExecutingBlock subroutineInstance)
        {
            return new SubroutineActivateChange(
                subroutineInstance);
        }

        /// <summary>
        /// Creates the subroutine deactivate change.
        /// </summary>
        /// <param name="subroutineInstance">The subroutine instance.</param>
        /// <returns></returns>
        public IChange CreateSubroutineDeactivateChange(IExecutingSubroutine subroutineInstance)
        {
            return new SubroutineDeactivateChange(
                subroutineInstance);
        }

        /// <summary>
        /// Creates the variable change.
        /// </summary>
        /// <param name="variableTable">The variable table.</param>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public IChange CreateVariableChange(
            IVariableTable variableTable,
            int index,
            IVariable value)
        {
            return new VariableChange(
                variableTable,
                index,
                value);
        }

        /// <summary>
        /// Creates the styles change.
        /// </summary>
        /// <param name="styles">The styles.</param>
        /// <returns></returns>
        public IChange CreateStylesChange(IEnumerable<Style> styles)
        {
            return new StylesChange(styles);
        }

        /// <summary>
        /// Creates the template change.
        /// </summary>
        /// <param name="templateName">The template name.</param>
        /// <param name="themeName">The theme name.</param>
        /// <returns></returns>
        public IChange CreateTemplateChange(string templateName, string themeName)
        {
            return new TemplateChange(templateName, themeName);
        }

        /// <summary>
        /// Creates the default rendering directive change.
        /// </summary>
        /// <param name="questionType">The question type.</param>
        /// <param name="directive">The directive.</param>
        /// <returns></returns>
        public IChange CreateDefaultRenderingDirectiveChange(QuickCodeQuestionType questionType, string directive)
        {
            return new DefaultRenderingDirectiveChange(questionType, directive);
        }
    }
}
