using System.Collections.Generic;

namespace Nfield.DataMap.EngineDataMap
{
    /// <summary>
    /// One variable of a questionnaire's data map, as the interview engine builds it while it walks
    /// the questionnaire: where the answer sits in the fixed-column record, its question, codes,
    /// constraints, and the tables or grids it belongs to.
    /// </summary>
    public class EngineVariable
    {
        public EngineVariable()
            : this(new Dictionary<string, string>())
        {
        }

        public EngineVariable(IDictionary<string, string> textPool)
        {
            TextPool = textPool;
            Codes = new EngineVariableCode[0];
            SubVariables = new EngineVariable[0];
            Position = -1;
            Length = -1;
            MultiPosition = -1;
            MultiLength = -1;
            Fraction = -1;
            SequenceNumber = -1;
            ButtonCodesPosition = -1;
            ButtonCodesLength = -1;
        }

        /// <summary>Texts shared by the variables of one question.</summary>
        public IDictionary<string, string> TextPool { get; }

        public string Name { get; set; }
        public string NfieldId { get; set; }
        public string Id { get; set; }
        public string IdIteration { get; set; }
        public string Label { get; set; }
        public string QuestionText { get; set; }
        public int QuestionNumber { get; set; }
        public int SequenceNumber { get; set; }
        public int SubsurveyNumber { get; set; }
        public int Line { get; set; }

        /// <summary>The question type as the compiled questionnaire states it (QuestionType values).</summary>
        public int ODINQuestionType { get; set; }
        /// <summary>The variable type (VariableType values).</summary>
        public int VariableType { get; set; }
        /// <summary>EngineVariableFlags.</summary>
        public uint Options { get; set; }
        /// <summary>The question's options as the compiled questionnaire states them.</summary>
        public ulong QuestionOptions { get; set; }
        public string Properties { get; set; }
        public string UIOptions { get; set; }
        public string ItemUIOptions { get; set; }
        public byte[] Filter { get; set; }

        public int Position { get; set; }
        public int Length { get; set; }
        public int Fraction { get; set; }
        public int MultiPosition { get; set; }
        public int MultiLength { get; set; }

        public EngineVariableCode[] Codes { get; set; }
        public EngineVariableCode[] ButtonCodes { get; set; }
        public int ButtonCodesPosition { get; set; }
        public int ButtonCodesLength { get; set; }
        public EngineVariableConstraint[] Constraints { get; set; }
        public EngineVariable[] SubVariables { get; set; }

        public string Table { get; set; }
        public string TableLabel { get; set; }
        public string TableIterationId { get; set; }
        public int TableIteration { get; set; }
        public int TableMaxIteration { get; set; }
        public int TableOrder { get; set; }
        /// <summary>The number of questions in the table.</summary>
        public int TableQuestions { get; set; }
        public string TableProperties { get; set; }
        public string TableQuestionExtension { get; set; }
        public EngineVariableTable[] ParentTables { get; set; }

        public int GridIteration { get; set; }
        public int GridMaxIteration { get; set; }
        public string GridIterationLabel { get; set; }
        public string GridProperties { get; set; }

        public override string ToString() => Name ?? NfieldId;
    }

    /// <summary>A code (answer category) of an engine variable.</summary>
    public class EngineVariableCode
    {
        public int Code { get; set; }
        public string CodeText { get; set; }
        public string AlphaText { get; set; }
        /// <summary>The category's options as the compiled questionnaire states them (EngineVariableCodeFlags).</summary>
        public ulong Options { get; set; }
        public string Properties { get; set; }
        public string Id { get; set; }
    }

    /// <summary>A range an answer must fall in.</summary>
    public class EngineVariableConstraint
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }
    }

    /// <summary>A table (repeated block) an engine variable sits in.</summary>
    public class EngineVariableTable
    {
        public string Table { get; set; }
        public string TableLabel { get; set; }
        public string TableIterationId { get; set; }
        public int TableIteration { get; set; }
        public int TableMaxIteration { get; set; }
        public int TableQuestions { get; set; }
        public string Properties { get; set; }
    }

    /// <summary>
    /// Flags of EngineVariable.Options; the engine's data map builder sets the same bits.
    /// </summary>
    [System.Flags]
    public enum EngineVariableFlags : uint
    {
        None = 0,
        Textless = 1,
        Unused = 2,
        Null = 4,
        Dummy = 8,
        Version2 = 16
    }

    /// <summary>Flags of EngineVariableCode.Options.</summary>
    [System.Flags]
    public enum EngineVariableCodeFlags : ulong
    {
        None = 0,
        /// <summary>A button category (an answer given by a button rather than the question's field).</summary>
        Button = 0x1000000000UL
    }

    /// <summary>The type of an engine variable.</summary>
    public enum VariableType
    {
        Unknown = 0,
        Single = 1,
        Set = 2,
        Text = 3,
        Internal = 4
    }

    /// <summary>The variable type numbers as the engine's data map builder names them (VariableType values).</summary>
    public enum EXWSurveyVariableType
    {
        xwVarUknown = VariableType.Unknown,
        xwVarCatVar = VariableType.Single,
        xwVarCatVarMulti = VariableType.Set,
        xwVarAlphanumeric = VariableType.Text,
        xwVarInternal = VariableType.Internal
    }

    /// <summary>The kind of variable written to an export.</summary>
    public enum VarType
    {
        Normal,
        Open,
        Random,
        Order,
        Button
    }

    /// <summary>How text is escaped when written to an export.</summary>
    public enum EscapeType
    {
        None,
        DoubleQuotes
    }

    /// <summary>What an export's filter writer works with.</summary>
    public class FilterCreateContext
    {
        public NfsExportArguments ExportArguments { get; set; }
    }
}
