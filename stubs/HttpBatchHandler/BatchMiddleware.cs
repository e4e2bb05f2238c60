// Stand-in for the HttpBatchHandler package (not served here): a POST of multipart/mixed to the
// matched path runs each application/http part through the rest of the pipeline in its own
// HttpContext and answers multipart/batch, one application/http response a part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using HttpBatchHandler.Events;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;

namespace Microsoft.AspNetCore.Builder
{
    public class BatchMiddlewareOptions
    {
        /// <summary>The path that takes batch requests.</summary>
        public PathString Match { get; set; } = "/api/batch";
        /// <summary>The hooks around each request.</summary>
        public BatchMiddlewareEvents Events { get; set; } = new BatchMiddlewareEvents();
    }

    public static class BatchMiddlewareExtensions
    {
        public static IApplicationBuilder UseBatchMiddleware(this IApplicationBuilder app, Action<BatchMiddlewareOptions> configure)
        {
            BatchMiddlewareOptions options = new BatchMiddlewareOptions();
            configure(options);
            return app.Use(next => context => IsBatch(context.Request, options) ? RunBatch(context, next, options) : next(context));
        }

        private static bool IsBatch(HttpRequest request, BatchMiddlewareOptions options)
            => HttpMethods.IsPost(request.Method) && request.Path.Equals(options.Match)
               && MediaTypeHeaderValue.TryParse(request.ContentType, out var type) && type.MediaType.Equals("multipart/mixed", StringComparison.OrdinalIgnoreCase);

        private static async Task RunBatch(HttpContext context, RequestDelegate next, BatchMiddlewareOptions options)
        {
            string boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(context.Request.ContentType).Boundary).Value;
            if (string.IsNullOrEmpty(boundary))
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }

            BatchStartContext start = new BatchStartContext { Request = context.Request };
            await options.Events.BatchStartAsync(start, context.RequestAborted);

            MultipartReader reader = new MultipartReader(boundary, context.Request.Body);
            List<byte[]> responses = new List<byte[]>();
            for (MultipartSection section = await reader.ReadNextSectionAsync(context.RequestAborted); section != null; section = await reader.ReadNextSectionAsync(context.RequestAborted))
            {
                using MemoryStream part = new MemoryStream();
                await section.Body.CopyToAsync(part, context.RequestAborted);
                responses.Add(await RunPart(context, next, options, start.State, part.ToArray()));
            }

            string responseBoundary = Guid.NewGuid().ToString();
            context.Response.StatusCode = StatusCodes.Status200OK;
            context.Response.ContentType = $"multipart/batch; boundary={responseBoundary}";
            foreach (byte[] response in responses)
            {
                await context.Response.WriteAsync($"--{responseBoundary}\r\nContent-Type: application/http; msgtype=response\r\n\r\n");
                await context.Response.Body.WriteAsync(response);
                await context.Response.WriteAsync("\r\n");
            }
            await context.Response.WriteAsync($"--{responseBoundary}--\r\n");
        }

        private static async Task<byte[]> RunPart(HttpContext batch, RequestDelegate next, BatchMiddlewareOptions options, object state, byte[] part)
        {
            HttpRequestFeature request = ParseRequest(part, batch.Request);
            BatchResponseFeature response = new BatchResponseFeature();
            MemoryStream responseBody = new MemoryStream();
            FeatureCollection features = new FeatureCollection();
            features.Set<IHttpRequestFeature>(request);
            features.Set<IHttpResponseFeature>(response);
            features.Set<IHttpResponseBodyFeature>(new StreamResponseBodyFeature(responseBody));

            await options.Events.BatchRequestPreparationAsync(new BatchRequestPreparationContext { RequestFeature = request, Features = features, State = state }, batch.RequestAborted);

            IHttpContextFactory factory = batch.RequestServices.GetRequiredService<IHttpContextFactory>();
            HttpContext context = factory.Create(features);
            context.Features.Set<IServiceProvidersFeature>(new ServiceProvidersFeature { RequestServices = batch.RequestServices });
            try
            {
                await options.Events.BatchRequestExecutingAsync(new BatchRequestExecutingContext { Request = context.Request }, batch.RequestAborted);
                try
                {
                    await next(context);
                }
                catch (Exception) when (!response.HasStarted)
                {
                    context.Response.Clear();
                    context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                }
                await response.FireOnStarting();
                await options.Events.BatchRequestExecutedAsync(new BatchRequestExecutedContext { Request = context.Request }, batch.RequestAborted);
            }
            finally
            {
                factory.Dispose(context);
            }

            StringBuilder head = new StringBuilder($"HTTP/1.1 {response.StatusCode} {ReasonPhrases.GetReasonPhrase(response.StatusCode)}\r\n");
            foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> header in response.Headers)
            {
                head.Append($"{header.Key}: {header.Value}\r\n");
            }
            head.Append("\r\n");
            return Encoding.UTF8.GetBytes(head.ToString()).Concat(responseBody.ToArray()).ToArray();
        }

        // A part is a whole HTTP request: request line, headers, a blank line and the body.
        private static HttpRequestFeature ParseRequest(byte[] part, HttpRequest batch)
        {
            int headEnd = IndexOf(part, "\r\n\r\n"u8, out int separator);
            if (headEnd < 0) headEnd = IndexOf(part, "\n\n"u8, out separator);
            if (headEnd < 0) (headEnd, separator) = (part.Length, 0);

            string[] lines = Encoding.UTF8.GetString(part, 0, headEnd).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            string[] requestLine = lines[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string target = requestLine[1];
            if (!target.StartsWith('/') && Uri.TryCreate(target, UriKind.Absolute, out Uri uri)) target = uri.PathAndQuery;
            int query = target.IndexOf('?');

            HeaderDictionary headers = new HeaderDictionary();
            foreach (string line in lines.Skip(1).Where(l => l.Contains(':')))
            {
                int colon = line.IndexOf(':');
                headers.Append(line[..colon].Trim(), line[(colon + 1)..].Trim());
            }

            byte[] body = part[Math.Min(part.Length, headEnd + separator)..];
            if (headers.ContentLength is long length && length < body.Length) body = body[..(int)length];

            return new HttpRequestFeature
            {
                Method = requestLine[0],
                Protocol = requestLine.Length > 2 ? requestLine[2] : "HTTP/1.1",
                Scheme = batch.Scheme,
                PathBase = batch.PathBase,
                Path = Uri.UnescapeDataString(query < 0 ? target : target[..query]),
                QueryString = query < 0 ? "" : target[query..],
                RawTarget = target,
                Headers = headers,
                Body = new MemoryStream(body)
            };
        }

        private static int IndexOf(byte[] data, ReadOnlySpan<byte> value, out int length)
        {
            length = value.Length;
            return data.AsSpan().IndexOf(value);
        }

        // Keeps the OnStarting callbacks, which the pipeline registers to set headers, and runs them once the part has run.
        private class BatchResponseFeature : HttpResponseFeature
        {
            private readonly Stack<(Func<object, Task> Callback, object State)> onStarting = new();
            private bool started;

            public override bool HasStarted => started;

            public override void OnStarting(Func<object, Task> callback, object state) => onStarting.Push((callback, state));

            public async Task FireOnStarting()
            {
                started = true;
                while (onStarting.TryPop(out var item)) await item.Callback(item.State);
            }
        }
    }
}
