namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Determines the position of a label
    /// </summary>
    public enum LabelPosition
    {
        /// <summary>
        /// Not specified.
        /// </summary>
        None,

        /// <summary>
        /// The label's position before the category:
        /// "Label Category", "Label Input"
        /// </summary>
        Before,

        /// <summary>
        /// The label's position after the category:
        /// "Category Label", "Input Label"
        /// </summary>
        After,

        /// <summary>
        /// The label's position above the category:
        /// "Label
        ///  Category"
        /// </summary>
        Above,

        /// <summary>
        /// The label's position below the category:
        /// "Category
        /// Label"
        /// </summary>
        Below,

        /// <summary>
        /// The label's position overlaid on the category:
        /// "CatLabeleg"
        /// </summary>
        Inside,
    }
}
