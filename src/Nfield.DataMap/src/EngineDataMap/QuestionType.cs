namespace Nfield.DataMap.EngineDataMap
{
    /// <summary>
    /// Question types as EngineVariable.ODINQuestionType holds them (the engine's question type
    /// numbers), plus the "or button" forms the data map reports; DataMapType is the exported name.
    /// </summary>
    public enum QuestionType
    {
        None = 0,
        [DataMapType("SingleOrMulti")] Codes = 1,
        [DataMapType("Number")] Number = 2,
        [DataMapType("Text")] TextUnlimitedLength = 3,
        [DataMapType("Scale")] Scale = 4,
        [DataMapType("Line")] Line = 5,
        [DataMapType("Text")] TextLimitedLength = 6,
        [DataMapType("Form")] Form = 7,
        Language = 8,
        [DataMapType("Matrix")] Matrix = 9,
        [DataMapType("NumberOrButton")] NumberOrButton = 100,
        [DataMapType("TextOrButton")] TextWithLimitedLengthOrButton = 101,
        [DataMapType("TextOrButton")] TextWithUnlimitedLengthOrButton = 102
    }

    /// <summary>Names a question type in a data map export.</summary>
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class DataMapTypeAttribute : System.Attribute
    {
        public DataMapTypeAttribute(string dataMapType)
        {
            DataMapType = dataMapType;
        }

        public string DataMapType { get; }
    }
}
