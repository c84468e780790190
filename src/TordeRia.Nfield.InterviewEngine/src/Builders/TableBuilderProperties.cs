/*
 * Carries a table's name, description, iteration counters, order, parent key-value pairs,
 * properties text and iteration id as plain settable values with no checks between them.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal class TableBuilderProperties
    {
        public string TableName { get; set; }

        public string TableDescription { get; set; }

        public int TableIteration { get; set; }

        public int TableMaxIteration { get; set; }

        public int TableOrder { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Parents { get; set; }

        public string TableProperties { get; set; }

        public string TableIterationId { get; set; }
    }
}
