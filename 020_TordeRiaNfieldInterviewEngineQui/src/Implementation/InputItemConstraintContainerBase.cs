/*
 * Base for compound blocks that hold input constraints such as minimum and maximum. After loading,
 * RearrangeBlocks moves every child that is an IInputItemConstraint out of the block tree and into
 * a private list. GetConstraint then looks that list up by constraint type.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.Collections.Generic;
    using TordeRia.Nfield.StructuredDocuments;

    internal abstract class InputItemConstraintContainerBase : CompoundBlockBase, IInputItemConstraintContainer
    {
        private readonly IList<IInputItemConstraint> _constraints
            = new List<IInputItemConstraint>();

        protected InputItemConstraintContainerBase(IDocument<IBlock> document, IBlockFactory blockFactory)
            : base(document, blockFactory)
        {
        }

        public IEnumerable<IInputItemConstraint> Constraints
        {
            get { return _constraints; }
        }

        /// <summary>
        /// Returns the first collected constraint of the given type, or null if none matches. The
        /// cast throws InvalidCastException if TConstraint does not fit the stored constraint.
        /// </summary>
        public TConstraint GetConstraint<TConstraint>(InputItemConstraintType constraintType)
            where TConstraint : class, IInputItemConstraint
        {
            foreach (var constraint in Constraints)
            {
                if (constraint.ConstraintType == constraintType)
                {
                    return (TConstraint)constraint;
                }
            }

            return null;
        }

        public override void RearrangeBlocks()
        {
            for (var childElement = FirstChild; childElement != null;)
            {
                // The next sibling is captured before the child may be removed, so the walk
                // follows the original order whatever removal does to the child's links.
                var nextChild = childElement.NextSibling;

                var inputItemConstraint = childElement as IInputItemConstraint;
                if (inputItemConstraint != null)
                {
                    _constraints.Add(inputItemConstraint);
                    // Removed from the document so the constraint is reachable only through
                    // Constraints, not as a child block.
                    Document.RemoveDocumentElement(childElement);
                }

                childElement = nextChild;
            }
        }
    }
}
