/*
 * Declares the builder that gathers engine variables for a data map; Build yields the collected
 * EngineVariable items. Almost every method returns the builder, so calls can be chained.
 * Questions, form items, categories, use-buttons codes, text, constraints, filters and options are
 * added through it. Paired calls cover repeats, modes, tables and reachability, such as
 * StartRepeat and EndRepeat, PushMode and PopMode, SaveTable and RestoreTable, and SetUnreachable
 * and SetReachable.
 */
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using Nfield.DataMap.EngineDataMap;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IDataMapBuilder
    {
        /// <summary>
        /// This returns a bool rather than the builder, so a call chain cannot continue from it,
        /// unlike AddFormItem.
        /// </summary>
        bool AddQuestion(String id, int number, String name, QuickCodeQuestionType type, IField field, QuestionnaireItemOptions options, bool isWhiteSpace, bool isDummy);
        IDataMapBuilder AddFormItem(String id, int number, String name, QuickCodeQuestionType type, IField field, QuestionnaireItemOptions options, bool isWhiteSpace);
        IDataMapBuilder AddCategory(int responseCode, string answerCode, QuestionnaireItemOptions options);
        IDataMapBuilder AddUseButtons(int position, int length);
        IDataMapBuilder AddUseButtonsCode(int responseCode, string responseText, UInt64 codeOption, string properties);
        IDataMapBuilder StartRepeat();
        IDataMapBuilder EndRepeat();
        IDataMapBuilder AddText(String text);
        IDataMapBuilder AddConstraint(double minimum, double maximum);
        IDataMapBuilder AddCodesConstraint(bool includeMinimum, double minimum, double maximum);
        IDataMapBuilder IncrementSequence(int questionNumber);
        IDataMapBuilder SetLineNumber(int lineNumber);
        IDataMapBuilder SetTable(TableBuilderProperties properties);
        IDataMapBuilder SaveTable();
        IDataMapBuilder RestoreTable(string runtimeId);
        string TableName { get; }
        IDataMapBuilder SetRepeatHasTable(string runtimeId, bool hasTable);
        IDataMapBuilder AddQuestionOption(QuestionnaireItemOptions option);
        IDataMapBuilder AddUIOption(String option);
        IDataMapBuilder AddItemUIOption(String option);
        IDataMapBuilder AddFilter(byte[] filter, bool isAlwaysFalse);
        IDataMapBuilder SetFraction(int fraction);
        IDataMapBuilder SetMultiField(int position, int length);
        /// <summary>
        /// Returns the collected variables as a sequence, while BuildCategory returns the builder
        /// itself and stays chainable.
        /// </summary>
        IEnumerable<EngineVariable> Build();
        IDataMapBuilder BuildCategory();
        /// <summary>
        /// Takes a unique string id; RemoveDecision takes the same kind of id.
        /// </summary>
        DataMapDecision AddOrGetDecision(string uniqueId);
        IDataMapBuilder RemoveDecision(string uniqueId);
        IDataMapBuilder AddMode(DataMapBuilderMode mode);
        IDataMapBuilder RemoveMode(DataMapBuilderMode mode);
        /// <summary>
        /// Pairs with PopMode, which returns a DataMapBuilderMode. The modes are flags, so one
        /// value can carry several scopes; for example, 5 means InterviewDependentScope together
        /// with ButtonScope.
        /// </summary>
        IDataMapBuilder PushMode(DataMapBuilderMode filter);
        DataMapBuilderMode PopMode();
        bool HasMode(DataMapBuilderMode mode);
        /// <summary>
        /// Both reachability setters take a nullable line number, so they can be called without
        /// one.
        /// </summary>
        IDataMapBuilder SetUnreachable(int? lineNumber);
        IDataMapBuilder SetReachable(int? lineNumber);
        /// <summary>
        /// The only asynchronous member. It takes the questionnaire and returns a Task to await.
        /// </summary>
        Task ResetAsync(IQuestionnaire questionnaire);
        bool AllRoutesVisited();
        /// <summary>
        /// Tracking works by variable name; IsTracked tests a name, and ClearTrackedVariables
        /// returns the builder.
        /// </summary>
        IDataMapBuilder TrackVariable(string name);
        bool IsTracked(string name);
        IEnumerable<string> MarkedVariables { get; }
        IDataMapBuilder NotifyRepetition(bool UsedInCategoryReference);
        IDataMapBuilder ClearTrackedVariables();
        IDataMapBuilder ClearVariables();
        IDataMapBuilder AddLabel(string label);
        IDataMapBuilder AddMatrixHeaderText(string header);
        IDataMapBuilder SetQuestionProperties(string properties);
        IDataMapBuilder SetCategoryProperties(string properties);
        IDataMapBuilder AddId(string id);
        IDataMapBuilder AddUsedQuestion(int questionNumber);
        IDataMapBuilder ClearFilter();
        IEnumerable<EngineVariable> GetNotUsedQuestions();
        IDataMapBuilder SetItemSpacing(int itemSpace);
    }
}
