using System.Collections.Generic;
using JetBrains.Annotations;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Defines a category list option element.
    /// </summary>    
    [PublicAPI]
    public class Category
    {
        /// <summary>
        /// Unique id for the element.
        /// </summary>        
        public string CategoryId { get; set; }

        /// <summary>
        /// Number of constraints for option element.
        /// </summary>        
        public IEnumerable<Constraint> Constraints { get; set; }

        /// <summary>
        /// Collection of <see cref="Label{T}"/> nodes defining labels for the element.
        /// </summary>        
        public IEnumerable<Label<CategoryLabelContentBase>> Labels { get; set; }

        /// <summary>
        /// If defined, the <see cref="Id"/> matching the category element that is imposed on the interview as an Answer
        /// </summary>
        public Answer Answer { get; set; }

        /// <summary>
        /// Filter string, if defined
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// This attribute sits before the XML comment, so the comment is not attached as
        /// documentation.
        /// </summary>
        [PublicAPI]
        /// <summary>
        /// Flexible name / value pair collection for custom properties. Needs to be defined in the define_category element.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> CustomProperties { get; set; }

        /// <summary>
        /// Unique id for the script element for use when scripting.
        /// </summary>        
        public string ScriptId { get; set; }
    }
}
