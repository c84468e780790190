/*
 * Loads a questionnaire from a quick-code stream and exposes its variable table, key variable
 * indexes and execution id counter. LoadFrom reads a header block, then jumps to the position the
 * header records to read the variable table. It returns to just after the header to read the New
 * block and reads every remaining block as a child of it. It then adds an introduction block if
 * none exists, lets the New block rearrange its tree, finds the language and system variable
 * indexes, and sets BaseResponseBlocks to null.
 */
using System;
using System.Collections.Generic;
using System.IO;

using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    [Binding(typeof (IQuestionnaire))]
    internal class Questionnaire : DocumentBase<IBlock>, IQuestionnaire
    {
        private readonly IBlockFactory _blockFactory;
        private readonly IArgumentFactory _argumentFactory;

        private const string SampleRecordColumnLanguage = "TTLanguage";

        private int _currentExecutionId;

        public QuestionnaireMode Mode { get; }

        public Questionnaire(IBlockFactory blockFactory, IArgumentFactory argumentFactory, 
            IEngineOptions engineOptions)
        {
            Ensure.ArgumentNotNull(blockFactory, "blockFactory");
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _blockFactory = blockFactory;
            _argumentFactory = argumentFactory;
            Mode = engineOptions.QuestionnaireMode;

            _currentExecutionId = 0;
            // An index of -1 means "not found"; SearchVariableIndexes leaves it at -1 when no
            // variable has that name.
            LanguageVariableIndex = -1;
            SystemLanguageVariableIndex = -1;
            SystemIsTestVariableIndex = -1;
            SystemStopwatchVariableIndex = -1;
            VariableTable = new List<IVariableDefinition>();
            BaseResponseBlocks = new Dictionary<IBlock, IDictionary<int, IResponseBlock>>();
            // Question ids are matched without regard to case, so "Q1" and "q1" map to the same
            // question number.
            QuestionIdToQuestionNumberMapping = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        }

        public void LoadFrom(Stream reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            var header = _blockFactory.CreateBlockFromReader(this, this, reader) as IHeaderBlock;
            if (header == null)
            {
                throw new InvalidDataException("Header block not found in quick code");
            }

            // The variable table sits elsewhere in the stream, so the position after the header is
            // saved in order to resume sequential reading there afterwards.
            var startOfNextBlockPosition = reader.Position;
            reader.Position = header.VariableTablePosition;

            var variableTableBlock = _blockFactory.CreateBlockFromReader(this, this, reader) as IVariableTableBlock;
            if (variableTableBlock == null)
            {
                throw new InvalidDataException("Variable table not found in quick code");
            }
            VariableTable = variableTableBlock.Variables;

            reader.Position = startOfNextBlockPosition;

            var templateBlock = _blockFactory.CreateBlockFromReader(this, this, reader) as INewBlock;
            if (templateBlock == null)
            {
                throw new InvalidDataException("New block not found in quick code");
            }
            var parent = (IDocumentElement<IBlock>) templateBlock;

            while (!reader.IsAtEndOfStream())
            {
                // Each block read at this level is created as a child of the New block, and
                // reading continues until the stream is used up.
                var block = _blockFactory.CreateBlockFromReader(this, parent, reader);

                if (block.BlockType == BlockType.VariableTable)
                {
                    // A variable table met again during the sequential pass is removed, because it
                    // was already read through the header's recorded position.
                    RemoveDocumentElement(block);
                }
            }

            // An IntroductionBlock is added only when neither IntroBlock nor IntroductionBlock is
            // set, and it is inserted into the New block.
            if (templateBlock.IntroBlock == null && templateBlock.IntroductionBlock == null)
            {
                templateBlock.IntroductionBlock = new Implementation.IntroductionBlock();
                templateBlock.InsertChild(templateBlock.IntroductionBlock);
            }

            // Rearranging runs only after all blocks are read, so blocks such as BlockBlock can
            // move their complete child lists.
            templateBlock.RearrangeBlocks(_blockFactory, _argumentFactory);

            SearchVariableIndexes();

            BaseResponseBlocks = null;
        }

        /// <summary>
        /// Walks the table once, counting positions from 0; if a name matches more than once, the
        /// last match wins. The sample column name is matched without regard to case, while the
        /// system names must match exactly and must belong to predefined variables.
        /// </summary>
        internal void SearchVariableIndexes()
        {
            // Search for 'Language' variable and system 'LANGUAGE', '_ISTEST' and 'STOPWATCH'
            var index = 0;
            foreach (var variable in VariableTable)
            {
                if (variable.IsSampleData && variable.Name.Equals(SampleRecordColumnLanguage, StringComparison.OrdinalIgnoreCase))
                {
                    LanguageVariableIndex = index;
                }
                if (variable.IsPredefined)
                {
                    if (variable.Name.Equals("LANGUAGE", StringComparison.Ordinal))
                    {
                        SystemLanguageVariableIndex = index;
                    }
                    if (variable.Name.Equals("_ISTEST", StringComparison.Ordinal))
                    {
                        SystemIsTestVariableIndex = index;
                    }
                    if (variable.Name.Equals("STOPWATCH", StringComparison.Ordinal))
                    {
                        SystemStopwatchVariableIndex = index;
                    }
                }
                index++;
            }
        }

        public IList<IVariableDefinition> VariableTable { get; internal set; }

        public int LanguageVariableIndex { get; private set; }

        public int SystemLanguageVariableIndex { get; private set; }

        public int SystemIsTestVariableIndex { get; private set; }

        public int SystemStopwatchVariableIndex { get; private set; }

        /// <summary>
        /// Pre-increment makes the first id issued 1, then 2, and so on for each call.
        /// </summary>
        public int GenerateNextExecutionId() => ++_currentExecutionId;

        public IDictionary<IBlock, IDictionary<int, IResponseBlock>> BaseResponseBlocks { get; private set; }

        public IDictionary<string, int> QuestionIdToQuestionNumberMapping { get; private set; }

        public override string Name => string.Empty;
    }
}
