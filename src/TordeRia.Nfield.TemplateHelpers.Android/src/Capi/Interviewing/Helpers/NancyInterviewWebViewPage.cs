/*
 * Base page for interview views that replaces Nancy's Html and Url with the wrappers from this
 * namespace and exposes template file lookup as Template.
 */
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Capi.Interviewing.Helpers;
using Nancy.ViewEngines.Razor;

namespace TordeRia.Nfield.Capi.Interviewing.Helpers
{
    public abstract class NancyInterviewWebViewPage<T> : NancyRazorViewBase<T>
    {
        public HtmlHelper Html { get; private set; }

        public UrlHelper Url { get; private set; }

        protected NancyInterviewWebViewPage()
        {
            this.Template = DependencyResolverProvider.Current.Resolve<ITemplateRelatedFiles>();
        }

        public ITemplateRelatedFiles Template { get; private set; }

        public override void Initialize(RazorViewEngine engine, Nancy.ViewEngines.IRenderContext renderContext, object model)
        {
            base.Initialize(engine, renderContext, model);

            // The wrappers are built from base.Html and base.Url, so they exist only after
            // base.Initialize, and before that Html and Url are null.
            this.Html = new HtmlHelper<T>(this, base.Html);
            this.Url = new UrlHelper<T>(base.Url);
        }
    }
}
