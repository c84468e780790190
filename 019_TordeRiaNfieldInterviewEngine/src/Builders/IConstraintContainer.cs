/*
 * Holds constraints under an id and a container type, so the screen builder and the validators can
 * find and check them.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IConstraintContainer
    {
        string Id { get; }

        void AddConstraint(Constraint constraint);

        IEnumerable<Constraint> Constraints { get; }

        ConstraintContainerType ContainerType { get; }
    }
}
