/*
 * Declares a builder for one category that also holds paragraphs, constraints, custom properties
 * and a script id. Build produces the Category.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ICategoryBuilder : IParagraphBuilderContainer, IConstraintContainer, ICustomPropertiesContainer, IIdContainer
    {
        string CategoryId { get; }

        bool IsChecked { get; }

        bool IsExcludedFromRandomization { get; }

        bool IsOpen { get; }

        string Filter { get; set; }

        Category Build();
    }
}
