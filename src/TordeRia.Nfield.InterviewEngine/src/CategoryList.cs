using System.Collections.Generic;
using JetBrains.Annotations;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Defines any list of categories displayed in the questionaire. This can eg be a category list or a radiobutton list.
    /// </summary>
    [PublicAPI]
    public class CategoryList : ParagraphContentBase
    {
        /// <summary>
        /// Display hint for the renderering engine on how to render  category list control. Eg Radiobutton
        /// </summary>
        public string DisplayHint { get; set; }

        /// <summary>
        /// Collection of groups nested within the category list.Group element.
        /// </summary>
        public IEnumerable<CategoryGroup> Groups { get; set; }

        /// <summary>
        /// Number of Constraint elements for category list element.
        /// </summary>
        public IEnumerable<Constraint> Constraints { get; set; }

        /// <summary>
        /// Rendering directive specifying when the category list element should be rendered.
        /// </summary>
        public string RenderingDirective { get; set; }

        /// <summary>
        /// Ordering of categories in category list element, Values: 'Order', 'Randomize', 'AlphabeticalText', 'AlphabeticalValue'
        /// </summary>
        public string AnswerOrder { get; set; }

        /// <summary>
        /// This attribute sits before the XML comment, so the comment is not attached as
        /// documentation.
        /// </summary>
        [PublicAPI]
        /// <summary>
        /// Flexible name / value pair collection for custom properties. Needs to be defined in the define_categoryList element.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> RenderingOptions { get; set; }
    }
}
