/*
 * Finds response blocks by integer category reference or by search criteria, and lists the
 * category list references used.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ICategoryHolder
    {
        IResponseBlock FindCategory(int categoryReference);

        IResponseBlock FindCategory(CategorySearchCriteria criteria);

        IEnumerable<ICategoryListReferenceBlock> UsedLists { get; }
    }
}
