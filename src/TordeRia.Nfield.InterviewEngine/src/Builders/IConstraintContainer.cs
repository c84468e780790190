/*
 * Declares a holder of constraints under an id. Constraints can be added, listed and removed by
 * constraint name, and the container reports its kind.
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

        void RemoveConstraints(ConstraintName userButton);
    }
}
