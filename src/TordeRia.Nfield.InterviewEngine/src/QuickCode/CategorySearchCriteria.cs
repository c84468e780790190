/*
 * Holds one category lookup rule: a match kind plus the value to compare. Because the constructor
 * is private, the only way to build one is ByCode or ById, so the value is an int for Code and a
 * string for Id.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public class CategorySearchCriteria
    {
        private CategorySearchCriteria(CategoryMatch match, object searchValue)
        {
            Match = match;
            SearchValue = searchValue;
        }

        public CategoryMatch Match { get; }

        public object SearchValue { get; }

        public static CategorySearchCriteria ByCode(int code)
        {
            return new CategorySearchCriteria(CategoryMatch.Code, code);
        }

        public static CategorySearchCriteria ById(string id)
        {
            return new CategorySearchCriteria(CategoryMatch.Id, id);
        }
    }
}
