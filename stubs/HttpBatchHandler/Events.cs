// Stand-in for the HttpBatchHandler package (not served here): the events around each request of a
// batch, with the members that the library uses.
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace HttpBatchHandler.Events
{
    /// <summary>Hooks called while a batch runs; each does nothing unless overridden.</summary>
    public class BatchMiddlewareEvents
    {
        /// <summary>Once, when a batch request arrives.</summary>
        public virtual Task BatchStartAsync(BatchStartContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;

        /// <summary>For each part, once it is parsed and before its HttpContext is made.</summary>
        public virtual Task BatchRequestPreparationAsync(BatchRequestPreparationContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;

        /// <summary>For each part, just before it runs through the pipeline.</summary>
        public virtual Task BatchRequestExecutingAsync(BatchRequestExecutingContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;

        /// <summary>For each part, after it has run.</summary>
        public virtual Task BatchRequestExecutedAsync(BatchRequestExecutedContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }

    public class BatchStartContext
    {
        /// <summary>The batch request.</summary>
        public HttpRequest Request { get; init; }
        /// <summary>State handed on to the later events.</summary>
        public object State { get; set; }
    }

    public class BatchRequestPreparationContext
    {
        /// <summary>The parsed request of the part.</summary>
        public IHttpRequestFeature RequestFeature { get; init; }
        /// <summary>The features from which the part's HttpContext is made.</summary>
        public IFeatureCollection Features { get; init; }
        /// <summary>The state set at the start.</summary>
        public object State { get; init; }
    }

    public class BatchRequestExecutingContext
    {
        /// <summary>The part's request.</summary>
        public HttpRequest Request { get; init; }
    }

    public class BatchRequestExecutedContext
    {
        /// <summary>The part's request.</summary>
        public HttpRequest Request { get; init; }
    }
}
