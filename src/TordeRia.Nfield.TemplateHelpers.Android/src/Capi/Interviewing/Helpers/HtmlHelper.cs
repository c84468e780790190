/*
 * Bridges Nancy's Razor helpers to the MVC-style Html surface that interview templates call. The
 * generic HtmlHelper wraps a view and its Nancy HtmlHelpers. It passes Raw and partial rendering
 * through to them and builds hidden inputs itself. BeginForm becomes a NancyForm that writes its
 * tags straight to the view. The abstract base fixes this surface, so pages can expose it without
 * the type argument.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Nancy.ViewEngines.Razor;
using TordeRia;

namespace TordeRia.Nfield.Capi.Interviewing.Helpers
{
    public class HtmlHelper<T> : HtmlHelper
    {
        private readonly HtmlHelpers<T> _helper;

        private const string InputTypeHiddenFormat = "<input type=\"hidden\" name=\"{0}\" value=\"{1}\" />";

        public HtmlHelper(NancyRazorViewBase<T> view, HtmlHelpers<T> helper)
        {
            Ensure.ArgumentNotNull(view, "view");
            Ensure.ArgumentNotNull(helper, "helper");

            // View, ViewBag and Model are captured once here, and Model comes from the helper
            // rather than the view.
            View = view;
            ViewBag = view.ViewBag;
            _helper = helper;
            Model = helper.Model;
        }

        public override IHtmlString Raw(string text)
        {
            return _helper.Raw(text);
        }

        public override void RenderPartial(string viewName, object model)
        {
            // Partial names get an underscore prefix, so "Question" renders "_Question".
            View.Write(_helper.Partial(string.Format(CultureInfo.InvariantCulture, "_{0}", viewName), model));
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "TordeRia.Nfield.Capi.Interviewing.Helpers.HtmlHelper.Raw(System.String)")]
        public override IHtmlString Hidden(string key, object value)
        {
            // A null value yields value="" rather than failing.
            string hidden = string.Format(CultureInfo.InvariantCulture, InputTypeHiddenFormat, key, value ?? string.Empty);

            return Raw(hidden);
        }

        public override NancyForm BeginForm(string actionName, string controllerName, object routeValues, FormMethod method)
        {
            // Only the method reaches the form, and its action attribute is always empty.
            Unused.Parameters(actionName, controllerName, routeValues);

            return new NancyForm(View, method);
        }
    }

    public abstract class HtmlHelper
    {
        public abstract IHtmlString Raw(string text);
        public abstract void RenderPartial(string viewName, object model);

        public abstract IHtmlString Hidden(string key, object value);

        public abstract NancyForm BeginForm(string actionName, string controllerName, object routeValues, FormMethod method);

        public object Model { get; protected set; }
        public NancyRazorViewBase View { get; protected set; }
        public object ViewBag { get; protected set; }
    }
}
