/*
 * Classifies the kind of builder that holds constraints and what a group contains; None is the
 * first value of each enum.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal enum ConstraintContainerType
    {
        None,
        Category,
        Open,
        CategoryList,
        Group
    } ;

    internal enum GroupContentType
    {
        None,
        TextOnly,
        InputItems
    } ;
}
