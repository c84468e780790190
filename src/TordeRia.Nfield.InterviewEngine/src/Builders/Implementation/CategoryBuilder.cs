/*
 * Collects the parts of one answer category (id, checked state, labels, constraints, custom
 * properties, filter and script id) and turns them into a Category in Build. It also acts as a
 * paragraph container so content can be written into the category's label. The first read of
 * CurrentParagraphBuilder creates that label, and later reads reuse it, while ending or adding
 * paragraphs throws. The static Init registers a Func<CategoryBuilder> with the resolver so a
 * factory can obtain a fresh builder for each category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(CategoryBuilder))]
    internal class CategoryBuilder :
        ICategoryBuilder
    {
        /// <summary>
        /// Run with the resolver when this class's binding is accepted; because the binding uses
        /// the default transient behavior, each call of the registered delegate resolves a new
        /// builder.
        /// </summary>
        [StaticInitMethod]
        public static void Init(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");

            dependencyResolver.AddInstanceBinding<Func<CategoryBuilder>>(() => dependencyResolver.Resolve<CategoryBuilder>());
        }

        private readonly ILabelBuilderFactory _labelBuilderFactory;
        internal IList<ILabelBuilder<CategoryLabelContentBase>> Labels { get; private set; }
        /// <summary>
        /// Not readonly because RemoveConstraints replaces the list with a filtered copy.
        /// </summary>
        private IList<Constraint> _constraints = new List<Constraint>();
        private readonly IList<KeyValuePair<string, string>> _customProperties = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Starts empty so Build passes an empty string, not null, when AddScriptId is never
        /// called.
        /// </summary>
        private string _scriptId = string.Empty;
            

        public CategoryBuilder(ILabelBuilderFactory labelBuilderFactory)
        {
            Ensure.ArgumentNotNull(labelBuilderFactory, "labelBuilderFactory");

            _labelBuilderFactory = labelBuilderFactory;
            Labels = new List<ILabelBuilder<CategoryLabelContentBase>>();
        }

        public void EndCurrentParagraph()
        {
            throw new InvalidOperationException("Cannot end a paragraph on a category");
        }

        public ISegmentBuilder SegmentBuilder { get; internal set; }

        public IParagraphContentContainer CurrentParagraphBuilder
        {
            get
            {
                // A category holds a single label; it is created lazily with no position, and
                // every call returns that same first label.
                if (Labels.Count == 0)
                {
                    Labels.Add(_labelBuilderFactory.CreateLabelBuilder<CategoryLabelContentBase>(LabelPosition.None));
                }
                return Labels[0];
            }
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId)
        {
            throw new InvalidOperationException("Cannot create new paragraphs on a category");
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId, string displayHint)
        {
            throw new InvalidOperationException("Cannot create new paragraphs on a category");
        }

        public string CategoryId { get; internal set; }

        public bool IsChecked { get; internal set; }

        public bool IsExcludedFromRandomization { get; internal set; }

        public bool IsOpen { get; internal set; }

        public string Filter { get; set; }
        
        public Category Build()
        {
            // Answer is set only for a checked category, with both AnswerId and Value equal to the
            // id: a checked category "3" gives AnswerId "3" and Value "3", and an unchecked one
            // gives null.
            return new Category
            {
                CategoryId = CategoryId,
                Answer = IsChecked ? new Answer { AnswerId = CategoryId, Value = CategoryId } : null,
                Constraints = _constraints,
                Labels = BuildLabels(),
                Filter = Filter,
                CustomProperties = CustomProperties,
                ScriptId = ScriptId
            };
        }

        private IEnumerable<Label<CategoryLabelContentBase>> BuildLabels()
        {
            // ToList runs every label builder's Build now rather than whenever the result is
            // enumerated.
            return Labels.Select(builder => builder.Build()).ToList();
        }

        public string Id
        {
            get { return CategoryId; }
        }

        public void AddConstraint(Constraint constraint)
        {
            _constraints.Add(constraint);
        }

        public IEnumerable<Constraint> Constraints
        {
            get { return _constraints; }
        }

        public ConstraintContainerType ContainerType
        {
            get { return ConstraintContainerType.Category; }
        }

        public void RemoveConstraints(ConstraintName constraintName)
        {
            // Matches by comparing each constraint's name string with the enum value's name, and
            // drops every match.
            _constraints = _constraints.Where(c => c.Name != constraintName.ToString()).ToList();
        }

        public IEnumerable<KeyValuePair<string, string>> CustomProperties
        {
            get { return _customProperties; }
        }

        public void AddCustomProperty(string propertyKey, string propertyValue)
        {
            // Stored as a list of pairs, so the same key may be added more than once and all
            // entries are kept.
            _customProperties.Add(new KeyValuePair<string, string>(propertyKey, propertyValue));
        }

        public string ScriptId
        {
            get { return _scriptId; }
        }

        public void AddScriptId(string id)
        {
            // Replaces any earlier script id; only the last one reaches Build.
            _scriptId = id;
        }
    }
}
