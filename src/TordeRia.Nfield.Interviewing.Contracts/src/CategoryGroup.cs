/*
 * Gathers categories under shared basic-paragraph labels, linking down to its categories and up to
 * its category list.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class CategoryGroup
    {
        public string CategoryGroupId { get; set; }

        public IEnumerable<Label<BasicParagraphContent>> Labels { get; set; }
        public IEnumerable<Category> Categories { get; set; }
        public CategoryList CategoryList { get; set; }
    }
}
