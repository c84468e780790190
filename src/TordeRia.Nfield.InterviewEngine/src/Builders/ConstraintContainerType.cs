/*
 * Lists the kinds of container a constraint can belong to. None is the first member and so the
 * default value.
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
    }
}
