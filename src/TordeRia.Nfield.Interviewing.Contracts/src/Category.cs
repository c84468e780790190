/*
 * One answer option within a category group, carrying its constraints, labels, answer, filter,
 * custom properties and script id.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class Category
    {
        public string CategoryId { get; set; }

        public IEnumerable<Constraint> Constraints { get; set; }
        public IEnumerable<Label<CategoryLabelContentBase>> Labels { get; set; }
        public Answer Answer { get; set; }
        public string Filter { get; set; }
        public IEnumerable<KeyValuePair<string, string>> CustomProperties { get; set; }
        public string ScriptId { get; set; }
        /// <summary>
        /// Reference back to the owning group; with CategoryGroup.Categories this forms a reference
        /// cycle in the object graph.
        /// </summary>
        public CategoryGroup CategoryGroup { get; set; }
    }
}
