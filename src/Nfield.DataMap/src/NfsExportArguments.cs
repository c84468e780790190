namespace Nfield.DataMap
{
#pragma warning disable 1591
    /// <summary>
    /// Settings for an export in the fixed-column format.
    /// </summary>
    public class NfsExportArguments
    {
        /// <summary>
        /// Flags not set here keep their C# default of false.
        /// </summary>
        public NfsExportArguments()
        {
            DianaMaxCodesVariable = 10000000;
            LineLength = 120;
            VariableTextInFrontOfQuestionText = true;
            UseCodeN = true;
            IncludeTextlessAndUnusedQuestions = true;
            GenerateCodesForScaleQuestions = true;
            IncludeNullFilterAndDummyQuestions = true;
            MatrixTextAsDSCTableLabel = true;
        }

        public bool UseQuestionN { get; set; }

        public bool WriteOrderAndRandom { get; set; }

        /// <summary>
        /// Read by ShouldWriteToNfsExport: when false, Null and Dummy variables are dropped.
        /// </summary>
        public bool IncludeNullFilterAndDummyQuestions { get; set; }

        /// <summary>
        /// Read by ShouldWriteToNfsExport to decide on Textless and Unused variables.
        /// </summary>
        public bool IncludeTextlessAndUnusedQuestions { get; set; }

        public bool NoDuplicateText { get; set; }

        public bool NoCommentLines { get; set; }

        public bool MatrixTextAsDSCTableLabel { get; set; }

        public bool AddFiltersToVariables { get; set; }

        public bool VariableTextInFrontOfQuestionText { get; set; }

        public bool GenerateCodesForScaleQuestions { get; set; }

        public int DianaMaxCodesVariable { get; set; }

        public int LineLength { get; set; }

        /// <summary>
        /// When set, CodeText falls back to "Code N" for codes without text.
        /// </summary>
        public bool UseCodeN { get; set; }

        public string Language { get; set; }

        public bool WriteBOM { get; set; }
    }
}
