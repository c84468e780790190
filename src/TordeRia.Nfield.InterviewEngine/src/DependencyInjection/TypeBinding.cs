/*
 * Records one pending multiple binding: contract type, implementing type and lifetime.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.DependencyInjection
{
    internal class TypeBinding
    {
        public Type TypeToBind { get; set; }

        public BindingBehavior Behavior { get; set; }

        public Type TypeToResolve { get; set; }
    }
}
