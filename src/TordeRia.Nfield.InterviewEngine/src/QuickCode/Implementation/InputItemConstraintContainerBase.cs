/*
 * Base for compound blocks that carry input constraints. Constraints arrive either through the
 * constructor or during RearrangeBlocks, which pulls constraint children out of the block tree
 * into a private list. GetConstraint searches that list by type. RearrangeBlocks also makes sure a
 * user-interface options child exists.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.Collections.Generic;
    using System.Linq;
    using StructuredDocuments;

    internal abstract class InputItemConstraintContainerBase : CompoundBlockBase, IInputItemConstraintContainer
    {
        private readonly IList<IInputItemConstraint> _constraints;

        protected InputItemConstraintContainerBase() : this(Enumerable.Empty<IInputItemConstraint>())
        {
        }

        protected InputItemConstraintContainerBase(IEnumerable<IInputItemConstraint> constraints)
        {
            // ToList gives this instance its own list, so later additions in RearrangeBlocks do
            // not touch the caller's sequence.
            this._constraints = constraints.ToList();
        }

        public IEnumerable<IInputItemConstraint> Constraints
        {
            get
            {
                return this._constraints;
            }
        }

        /// <summary>
        /// Returns the first constraint whose type matches, cast directly to TConstraint, so a
        /// constraint of a different class throws; with no match it returns null.
        /// </summary>
        public TConstraint GetConstraint<TConstraint>(InputItemConstraintType constraintType) where TConstraint : class, IInputItemConstraint
        {
            foreach (var constraint in Constraints)
            {
                if (constraint.ConstraintType == constraintType)
                {
                    return (TConstraint)constraint;
                }
            }

            return default(TConstraint);
        }

        public override void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            if (this.FindElement<IUserInterfaceOptionsBlock>(e => true) == null)
            {
                InsertChild(new UserInterfaceOptionsBlock());
            }

            for (var node = FirstChild; node != null; )
            {
                // The next sibling is taken before any removal so that the walk can go on past a
                // node that gets detached.
                var nextNode = node.NextSibling;
                var inputItemConstraint = node as IInputItemConstraint;
                if (inputItemConstraint != null)
                {
                    this._constraints.Add(inputItemConstraint);
                    // When a data map is being generated, the constraint stays in the tree as well
                    // as in the list.
                    if (!IsGeneratingDataMap)
                    {
                        Document.RemoveDocumentElement(node);
                    }
                }
                node = nextNode;
            }
            base.RearrangeBlocks(blockFactory, argumentFactory);
        }
    }
}
