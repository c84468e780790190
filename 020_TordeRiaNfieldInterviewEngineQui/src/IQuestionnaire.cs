/*
 * A document of blocks loaded from a stream reader. It exposes the variable definition table and
 * int indexes for the language, system language and test variables.
 */
using System.Collections.Generic;
using TordeRia.Nfield.StructuredDocuments;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IQuestionnaire : IDocument<IBlock>
    {

        void LoadFrom(IStreamReader reader);

        IList<IVariableDefinition> VariableTable { get; }

        int LanguageVariableIndex { get; }
        
        int SystemLanguageVariableIndex { get; }

        int SystemIsTestVariableIndex { get; }
    }
} 
