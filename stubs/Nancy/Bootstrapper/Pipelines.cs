// Stands in for Nancy's application pipelines: the error hooks run when a route fails.
using System;
using System.Collections.Generic;

namespace Nancy.Bootstrapper
{
    public interface IPipelines
    {
        ErrorPipeline OnError { get; }
    }

    public class Pipelines : IPipelines
    {
        public ErrorPipeline OnError { get; } = new ErrorPipeline();
    }

    public class ErrorPipeline
    {
        private readonly List<Func<NancyContext, Exception, dynamic>> _items = new List<Func<NancyContext, Exception, dynamic>>();

        public void AddItemToStartOfPipeline(Func<NancyContext, Exception, dynamic> item)
        {
            _items.Insert(0, item);
        }

        /// <summary>
        /// Runs the hooks in order; the first one that returns something gives the response.
        /// </summary>
        internal object Invoke(NancyContext context, Exception exception)
        {
            foreach (var item in _items)
            {
                object result = item(context, exception);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
