/*
 * Produces group builders by invoking the injected delegate. It then sets the new builder's
 * content type, display hint and segment builder, so a caller gets a configured GroupBuilder from
 * one call.
 */
using System;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(IGroupBuilderFactory), Behavior = BindingBehavior.Singleton)]
    internal class GroupBuilderFactory : IGroupBuilderFactory
    {
        private readonly Func<GroupBuilder> _factory;

        public GroupBuilderFactory(Func<GroupBuilder> factory)
        {
            Ensure.ArgumentNotNull(factory, "factory");
            _factory = factory;
        }

        #region IGroupBuilderFactory Members

        public IGroupBuilder CreateGroupBuilder(GroupContentType contentType, string displayHint, ISegmentBuilder segmentBuilder)
        {
            // A builder is obtained from the delegate on each call, and its properties are set
            // before it is returned.
            GroupBuilder builder = _factory.Invoke();
            builder.ContentType = contentType;
            builder.DisplayHint = displayHint;
            builder.SegmentBuilder = segmentBuilder;
            return builder;
        }

        #endregion
    }
}
