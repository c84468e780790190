/*
 * Writes a form opening tag to the view when constructed and the closing tag when disposed. A
 * using block in a template therefore wraps its markup in a form with an empty action.
 */
using System;
using System.Globalization;
using Nancy.ViewEngines.Razor;

namespace TordeRia.Nfield.Capi.Interviewing.Helpers
{
    public class NancyForm : DisposableObject
    {
        private readonly NancyRazorViewBase _view;
        private const string FormActionFormat = "<form action=\"\" method=\"{0}\">";

        public NancyForm(NancyRazorViewBase view, FormMethod method)
        {
            Ensure.ArgumentNotNull(view, "view");

            this._view = view;
            this._view.WriteLiteral(string.Format(CultureInfo.InvariantCulture, FormActionFormat, method.ToString().ToInvariantLower()));
        }

        protected override void Dispose(Boolean disposing)
        {
            // The closing tag is written only on an explicit Dispose, not from finalization.
            if (disposing)
            {
                this._view.WriteLiteral("</form>");
            }

            base.Dispose(disposing);
        }
    }
}
