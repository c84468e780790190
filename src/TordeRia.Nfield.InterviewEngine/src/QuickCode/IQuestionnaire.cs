/*
 * Questionnaire document loaded from a stream, exposing a variable table, indexes of system
 * variables, an execution id generator, per-block response maps keyed by int, and question id to
 * number mapping.
 */
using System.Collections.Generic;
using System.IO;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    using StructuredDocuments;

    public interface IQuestionnaire : IDocument<IBlock>
    {
        void LoadFrom(Stream reader);

        IList<IVariableDefinition> VariableTable { get; }
        
        int LanguageVariableIndex { get; }

        int SystemLanguageVariableIndex { get; }

        int SystemStopwatchVariableIndex { get; }

        int SystemIsTestVariableIndex { get; }

        int GenerateNextExecutionId();

        IDictionary<IBlock, IDictionary<int, IResponseBlock>> BaseResponseBlocks { get; }
            
        IDictionary<string, int> QuestionIdToQuestionNumberMapping { get; }
    }
}
