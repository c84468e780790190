/*
 * A singleton that fills the Nancy view cache for one domain on a background task.
 * StartCacheProcess starts CacheProcess, which gets the domain's template names. For each template
 * it sets the shared interview context, merges the DefaultTemplate views with the template's own
 * views and asks the view locator for each of them. StopCacheProcess cancels the work and blocks
 * until the task ends. One CancellationTokenSource is shared by both paths: it is checked before
 * each view and replaced on the next start after a cancel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nancy;
using Nancy.ViewEngines;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Interviewing;
using Nfield.Capi.Client.Core.TemplateHelpers;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Nancy
{
    [Binding(typeof(ITemplateViewEngineCacheGenerator), Behavior = BindingBehavior.Singleton)]
    internal class TemplateViewEngineCacheGenerator : DisposableObject, ITemplateViewEngineCacheGenerator
    {
        private readonly ILogger _log;
        private readonly ITemplateExplorer _templateExplorer;
        private readonly IViewLocator _viewLocator;
        private readonly IInterviewServiceState _interviewServiceState;
        /// <summary>
        /// This token source is replaced in StartCacheProcess once it has been cancelled, and it is
        /// disposed in Dispose.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Holds the most recently started task only. A new start overwrites it without waiting for
        /// the previous task.
        /// </summary>
        private Task _cachingTask;
        /// <summary>
        /// Partial views get no extension; for example, "Header" becomes "views/Interview/Header".
        /// </summary>
        private const string NancyPathForInterviewPartialViews = "views/Interview/{0}";
        /// <summary>
        /// Used only for the names listed in KnownNonPartialViews; for example, "DefaultLayout"
        /// becomes "views/Interview/DefaultLayout.cshtml".
        /// </summary>
        private const string NancyPathForInterviewViews = "views/Interview/{0}.cshtml";
        private static readonly string[] KnownNonPartialViews = new[] { "InterviewTemplate", "DefaultLayout" };
        /// <summary>
        /// Loaded once, using the domainId of the first call, and never reset. Later runs for other
        /// domains reuse the same list.
        /// </summary>
        private IEnumerable<string> _defaultTemplateViews;

        public TemplateViewEngineCacheGenerator(ILogger log, ITemplateExplorer templateExplorer, IViewLocator viewLocator, IInterviewServiceState interviewServiceState)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(templateExplorer, "templateExplorer");
            Ensure.ArgumentNotNull(viewLocator, "viewLocator");
            Ensure.ArgumentNotNull(interviewServiceState, "interviewServiceState");

            _log = log.ForContext(GetType());
            _templateExplorer = templateExplorer;
            _viewLocator = viewLocator;
            _interviewServiceState = interviewServiceState;
        }

        public void StartCacheProcess(string domainId)
        {
            // A cancelled source cannot be reset. Reusing it would cancel the new task before it
            // starts.
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = new CancellationTokenSource();
            }
            StartCaching(domainId);
        }

        public void StopCacheProcess()
        {
            // Cancel alone only sets a flag. The running task notices it at its next check before
            // a view, so waiting is needed to be sure it has stopped.
            _cancellationTokenSource.Cancel();

            if (_cachingTask != null)
            {
                _log.Verbose("Waiting for Caching Task to finish");
                try
                {
                    // Wait wraps task failures in an AggregateException. This includes a task that
                    // was cancelled before it started. Such failures are logged and swallowed.
                    _cachingTask.Wait();
                }
                catch (AggregateException ex)
                {
                    _log.Debug(ex, "Caching task ended without completing");
                }
                _log.Verbose("Caching task finished");
            }
        }

        protected virtual void StartCaching(string domainId)
        {
            // The token only stops the task from starting if it is already cancelled. Once the
            // task is running, cancellation is seen only through the checks in
            // CacheViewsForTemplate.
            _cachingTask = Task.Factory.StartNew(() => CacheProcess(domainId), _cancellationTokenSource.Token);
        }

        protected void CacheProcess(string domainId)
        {
            IEnumerable<string> templates = _templateExplorer.GetTemplateNames(domainId);
            CacheViewsForEachTemplate(domainId, templates);
        }

        private void CacheViewsForEachTemplate(string domainId, IEnumerable<string> templates)
        {
            foreach (var template in templates)
            {
                _log.Debug("Starting to cache views for template: {0}", template);

                // The context is set before the template's views are located. When the loop ends,
                // it is left on the last template processed.
                MaintainCorrectInterviewState(domainId, template);

                IEnumerable<string> viewNames = GetAllViewsForTemplate(domainId, template);
                // A false result means cancellation was seen, so the remaining templates are
                // skipped.
                if (!CacheViewsForTemplate(viewNames))
                {
                    return;
                }
            }
        }

        private bool CacheViewsForTemplate(IEnumerable<string> views)
        {
            foreach (var view in views)
            {
                // The check runs before each view, so cancellation takes effect between views,
                // never during a LocateView call.
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    _log.Debug("Cache process is stopped...");
                   return false;
                }

                var viewUrl = string.Format(
                    CultureInfo.InvariantCulture,
                    KnownNonPartialViews.Contains(view)
                        ? NancyPathForInterviewViews
                        : NancyPathForInterviewPartialViews,
                    view);

                _log.Debug("Caching the view: {0}", viewUrl);

                // The result is only logged. A view that is not found does not stop the loop.
                var viewMatch = _viewLocator.LocateView(viewUrl, null);
                _log.Debug(viewMatch != null
                    ? "Successfully cached the view: {0}"
                    : "Could not cache the view. View not found: {0}", viewUrl);
            }

            return true;
        }

        private IEnumerable<string> GetAllViewsForTemplate(string domainId, string templateName)
        {
            if (_defaultTemplateViews == null)
                _defaultTemplateViews = _templateExplorer.GetViewNames("DefaultTemplate", domainId);

            var templateViews = _templateExplorer.GetViewNames(templateName, domainId);
            // Union removes duplicates, so a view name shared with DefaultTemplate is located only
            // once. The default views come first.
            return _defaultTemplateViews.Union(templateViews);
        }

        private void MaintainCorrectInterviewState(string domainId, string template)
        {
            InterviewContextData.Instance.DomainId = domainId;
            InterviewContextData.Instance.UserTemplate = template;
            // This flag is set for every template, whether or not its views are found later.
            _interviewServiceState.TemplatesLoaded = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the token source is disposed here. A caching task that is still running is
                // not waited for.
                _cancellationTokenSource.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
