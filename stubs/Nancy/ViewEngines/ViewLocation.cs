// Stands in for Nancy's view location types: where a view is found, how it is looked up, and the
// render context a view engine works in.
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Nancy.ViewEngines
{
    public interface IViewLocator
    {
        ViewLocationResult LocateView(string viewName, NancyContext context);
    }

    /// <summary>
    /// For a precompiled view, Location is the assembly file and Name the view class's full name.
    /// </summary>
    public class ViewLocationResult
    {
        public ViewLocationResult(string location, string name, string extension, Func<TextReader> contents)
        {
            Location = location;
            Name = name;
            Extension = extension;
            Contents = contents;
        }

        public string Location { get; private set; }

        public string Name { get; private set; }

        public string Extension { get; private set; }

        public Func<TextReader> Contents { get; private set; }
    }

    public interface IViewCache
    {
        TCompiledView GetOrAdd<TCompiledView>(ViewLocationResult viewLocationResult, Func<ViewLocationResult, TCompiledView> valueFactory);
    }

    public interface IRenderContext
    {
        NancyContext Context { get; }

        IViewCache ViewCache { get; }

        ViewLocationResult LocateView(string viewName, dynamic model);
    }

    /// <summary>
    /// The render context of a module's request: views are found by the application's locator and
    /// compiled views kept per assembly file and class.
    /// </summary>
    internal class DefaultRenderContext : IRenderContext
    {
        private static readonly IViewCache Cache = new DefaultViewCache();
        private readonly IViewLocator _viewLocator;

        public DefaultRenderContext(NancyContext context, IViewLocator viewLocator)
        {
            Context = context;
            _viewLocator = viewLocator;
        }

        public NancyContext Context { get; private set; }

        public IViewCache ViewCache => Cache;

        public ViewLocationResult LocateView(string viewName, dynamic model)
        {
            return _viewLocator.LocateView(viewName, Context);
        }

        private class DefaultViewCache : IViewCache
        {
            private readonly ConcurrentDictionary<string, object> _views = new ConcurrentDictionary<string, object>();

            public TCompiledView GetOrAdd<TCompiledView>(ViewLocationResult viewLocationResult, Func<ViewLocationResult, TCompiledView> valueFactory)
            {
                var key = viewLocationResult.Location + "|" + viewLocationResult.Name + "|" + typeof(TCompiledView).FullName;
                return (TCompiledView)_views.GetOrAdd(key, _ => valueFactory(viewLocationResult));
            }
        }
    }
}
