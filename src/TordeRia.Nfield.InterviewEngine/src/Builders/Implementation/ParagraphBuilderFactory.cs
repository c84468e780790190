/*
 * Creates paragraph builders by invoking the injected delegate and assigning the paragraph id and
 * display hint. The single-argument overload passes a null display hint.
 */
using System;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(IParagraphBuilderFactory), Behavior = BindingBehavior.Singleton)]
    internal class ParagraphBuilderFactory : IParagraphBuilderFactory
    {
        private readonly Func<ParagraphBuilder> _factory;

        public ParagraphBuilderFactory(Func<ParagraphBuilder> factory)
        {
            Ensure.ArgumentNotNull(factory, "factory");
            _factory = factory;
        }

        #region IParagraphBuilderFactory Members

        public IParagraphBuilder CreateParagraphBuilder(string paragraphId)
        {
            return CreateParagraphBuilder(paragraphId, null);
        }

        public IParagraphBuilder CreateParagraphBuilder(string paragraphId, string displayHint)
        {
            // A new builder is requested from the delegate on every call, and its internal setters
            // are assigned here.
            ParagraphBuilder builder = _factory.Invoke();
            builder.ParagraphId = paragraphId;
            builder.DisplayHint = displayHint;
            return builder;
        }

        #endregion
    }
}
