using System.Collections.Generic;

namespace Nfield.DataMap
{
    /// <summary>
    /// Data transfer object for exporting a data map
    /// </summary>
    public class DataMapModel
    {
        /// <summary>
        /// Contains all the table and grid lists
        /// </summary>
        public IEnumerable<DataMapTableList> TableLists { get; set;  }

        /// <summary>
        /// A flat list of all the questions in the survey
        /// </summary>
        public IEnumerable<DataMapQuestion> Questions { get; set; }
    }

    /// <summary>
    /// Data transfer object for a question in an export
    /// </summary>
    public class DataMapQuestion
    {
        /// <summary>
        /// The question ID that will determine how this question should be sorted in the output.
        /// </summary>
        public string QuestionId { get; set; }

        /// <summary>
        /// The question ID that will uniquely identify a question, including tables in case it is part of a table/grid 
        /// Grids: only contain grid identification
        /// Tables: contain all tables it is part of and then the grid identification 
        /// </summary>
        public string HierarchicalQuestionId { get; set; }

        /// <summary>
        /// Gets or sets the type of the data map question.
        /// </summary>
        /// <value>
        /// The type of the data map question.
        /// </value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the text of the question.
        /// </summary>
        /// <value>
        /// The question text.
        /// </value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the label of the question.
        /// </summary>
        /// <value>
        /// The label of the data map question.
        /// </value>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the name of the question.
        /// </summary>
        /// <value>
        /// The name of the question.
        /// </value>
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets the property determining whether this a dummy variable
        /// </summary>
        /// <value>
        /// True if it is a dummy variable, otherwise false.
        /// </value>
        public bool IsDummy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allows multiple answers].
        /// </summary>
        /// <value>
        /// <c>true</c> if [allows multiple answers]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowsMultipleAnswers { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public KeyValuePair<string, string>[] Properties { get; set; }

        /// <summary>
        /// Gets or sets the available answers.
        /// </summary>
        /// <value>
        /// The available answers.
        /// </value>
        public IEnumerable<DataMapQuestionAnswer> AvailableAnswers { get; set; }

        /// <summary>
        /// Gets or sets the table items.
        /// </summary>
        /// <value>
        /// The table items.
        /// </value>
        public IEnumerable<DataMapQuestionTableListItem> TableItems { get; set; }

        /// <summary>
        /// The id of the question, when available from the source.
        /// It may be null for questions from metadata sets that has not yet been integrated into a questionnaire.
        ///  </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the iteration id of the question.
        /// </summary>
        public string IdIteration { get; set; }
    }

    /// <summary>
    /// Data transfer object for a question answer in a data map export
    /// </summary>
    public class DataMapQuestionAnswer
    {
        /// <summary>
        /// Gets or sets the code of the answer.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the value of the answer.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the specific answer allows an open answer (exploded as an OE variable in data)
        /// </summary>
        /// <value>
        /// <c>true</c> if [allows multiple open answer]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowsOpenAnswer { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public KeyValuePair<string, string>[] Properties { get; set; }

        /// <summary>
        /// Gets or sets the id of the answer. it may be null for questions from metadata sets that has not yet been integrated into a questionnaire.
        /// </summary>
        public string Id { get; set; }
    }

    /// <summary>
    /// Compares data map question answers by their code.
    /// </summary>
    internal class DistinctDataMapQuestionAnswerComparer : IEqualityComparer<DataMapQuestionAnswer>
    {
        /// <summary>
        /// Two answers are equal when their codes are equal, so Distinct keeps the first answer
        /// seen for each code and drops later ones with other texts or ids.
        /// </summary>
        public bool Equals(DataMapQuestionAnswer x, DataMapQuestionAnswer y)
        {
            // Neither argument is checked for null, so a null answer in the sequence throws here.
            return x.Code == y.Code;
        }

        /// <summary>
        /// Must stay consistent with Equals: hashing on anything besides Code would let duplicate
        /// codes slip through Distinct.
        /// </summary>
        public int GetHashCode(DataMapQuestionAnswer obj)
        {
            // A null Code throws here, so every answer passed to this comparer needs a code.
            return obj.Code.GetHashCode();
        }
    }

    /// <summary>
    /// Data transfer object for a table or grid item export
    /// </summary>
    public class DataMapQuestionTableListItem
    {
        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        /// <value>
        /// The name of the table.
        /// </value>
        public string TableName { get; set; }

        /// <summary>
        /// Gets or sets the iteration number of the table.
        /// </summary>
        /// <value>
        /// The iteration number of the table.
        /// </value>
        public int IterationNumber { get; set; }
    }

    /// <summary>
    /// Data transfer object for a table or grid in an export
    /// </summary>
    public class DataMapTableList
    {
        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        /// <value>
        /// The name of the table.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the parent table this table belongs to.
        /// </summary>
        /// <value>
        /// The name of the parent table.
        /// </value>
        public string ParentTableName { get; set; }

        /// <summary>
        /// Gets or sets the items in the table.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public IEnumerable<DataMapTableListItem> Items { get; set; }
    }

    /// <summary>
    /// Data transfer object for a table or grid in an export
    /// </summary>
    public class DataMapTableListItem
    {
        /// <summary>
        /// Gets or sets the iteration number for this item.
        /// </summary>
        /// <value>
        /// The iteration number.
        /// </value>
        public int IterationNumber { get; set; }

        /// <summary>
        /// Gets or sets the label for this item.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the id of the item, when available from the source.
        /// It may be null for questions from metadata sets that has not yet been integrated into a questionnaire.
        ///  </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public KeyValuePair<string, string>[] Properties { get; set; }
    }
}
