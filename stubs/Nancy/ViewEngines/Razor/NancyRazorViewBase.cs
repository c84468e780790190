// Stands in for Nancy's base class of compiled Razor views: the output buffer the generated
// Execute() writes into (literal text as is, values HTML-encoded), the layout and body, the view
// bag, and the typed model with its HTML and URL helpers.
using System.Net;
using System.Text;

namespace Nancy.ViewEngines.Razor
{
    public abstract class NancyRazorViewBase
    {
        private StringBuilder _contents = new StringBuilder();
        private string _body;

        public dynamic ViewBag { get; private set; }

        public string Layout { get; set; }

        protected RazorViewEngine Engine { get; private set; }

        protected IRenderContext RenderContext { get; private set; }

        public virtual void Initialize(RazorViewEngine engine, IRenderContext renderContext, object model)
        {
            Engine = engine;
            RenderContext = renderContext;
            ViewBag = renderContext.Context?.ViewBag;
        }

        public abstract void Execute();

        public virtual void Write(object value)
        {
            if (value == null)
            {
                return;
            }

            var html = value as IHtmlString;
            _contents.Append(html != null ? html.ToHtmlString() : WebUtility.HtmlEncode(value.ToString()));
        }

        public virtual void WriteLiteral(object value)
        {
            _contents.Append(value);
        }

        /// <summary>
        /// In a layout, the rendered output of the view that uses it.
        /// </summary>
        public IHtmlString RenderBody()
        {
            return new NonEncodedHtmlString(_body ?? string.Empty);
        }

        internal string ExecuteView(string body)
        {
            _body = body;
            _contents = new StringBuilder();
            Execute();
            return _contents.ToString();
        }
    }

    public abstract class NancyRazorViewBase<TModel> : NancyRazorViewBase
    {
        public TModel Model { get; private set; }

        public HtmlHelpers<TModel> Html { get; private set; }

        public UrlHelpers<TModel> Url { get; private set; }

        public override void Initialize(RazorViewEngine engine, IRenderContext renderContext, object model)
        {
            base.Initialize(engine, renderContext, model);
            Model = (TModel)model;
            Html = new HtmlHelpers<TModel>(engine, renderContext, Model);
            Url = new UrlHelpers<TModel>(engine, renderContext);
        }
    }
}
