/*
 * A group of categories inside a category list, with its own paragraph labels and its own category
 * collection.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace TordeRia.Nfield.InterviewEngine
{
    public class CategoryGroup
    {
        public string CategoryGroupId { get; set; }
        
        public IEnumerable<Label<BasicParagraphContent>> Labels { get; set; } 

        public IEnumerable<Category> Categories { get; set; }
    }
}
