// Stand-in for classic Swashbuckle (Web API 2): EnableSwagger, EnableSwaggerUi and the help page handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        /// <summary>
        /// Serves the Swagger 2.0 document of the configuration's routes at swagger/docs/{apiVersion}.
        /// </summary>
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure)
        {
            var docsConfig = new SwaggerDocsConfig();
            configure?.Invoke(docsConfig);
            httpConfig.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, null,
                new SwaggerDocsHandler(httpConfig, docsConfig));
            return new SwaggerEnabledConfiguration(httpConfig, docsConfig);
        }
    }

    public class SwaggerDocsConfig
    {
        internal string Version = "v1";
        internal string Title = "API";
        internal readonly List<string> XmlCommentsPaths = new List<string>();

        /// <summary>The document's only API version and its title.</summary>
        public void SingleApiVersion(string version, string title)
        {
            // Returns nothing here, so the description, contact and licence that classic
            // Swashbuckle lets callers chain on the InfoBuilder returned by SingleApiVersion
            // cannot be set.
            Version = version;
            Title = title;
        }

        /// <summary>An XML documentation file; read when the document is first asked for.</summary>
        public void IncludeXmlComments(string filePath)
        {
            XmlCommentsPaths.Add(filePath);
        }
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _docsConfig;

        internal SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            _httpConfig = httpConfig;
            _docsConfig = docsConfig;
        }

        /// <summary>
        /// Serves the swagger-ui-dist page at swagger/ui/index (its files from the swagger-ui folder)
        /// and redirects swagger to it.
        /// </summary>
        public void EnableSwaggerUi()
        {
            _httpConfig.Routes.MapHttpRoute("swagger_ui", "swagger/ui/{*assetPath}", null, null,
                new SwaggerUiHandler(_docsConfig));
            _httpConfig.Routes.MapHttpRoute("swagger_ui_shortcut", "swagger", null, null,
                new RedirectHandler("swagger/ui/index"));
        }
    }

    internal class SwaggerUiHandler : HttpMessageHandler
    {
        private const string Page = @"<!DOCTYPE html>
<html lang=""en"">
<head>
<meta charset=""UTF-8"">
<title>{0}</title>
<link rel=""stylesheet"" type=""text/css"" href=""swagger-ui.css"" />
</head>
<body>
<div id=""swagger-ui""></div>
<script src=""swagger-ui-bundle.js"" charset=""UTF-8""></script>
<script src=""swagger-ui-standalone-preset.js"" charset=""UTF-8""></script>
<script>
window.onload = function () {{
  window.ui = SwaggerUIBundle({{
    url: ""../docs/{1}"",
    dom_id: ""#swagger-ui"",
    deepLinking: true,
    validatorUrl: null,
    presets: [SwaggerUIBundle.presets.apis, SwaggerUIStandalonePreset],
    plugins: [SwaggerUIBundle.plugins.DownloadUrl],
    layout: ""StandaloneLayout""
  }});
}};
</script>
</body>
</html>
";
        private readonly SwaggerDocsConfig _config;

        public SwaggerUiHandler(SwaggerDocsConfig config)
        {
            _config = config;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var asset = request.GetRouteData().Values["assetPath"] as string;
            if (string.IsNullOrEmpty(asset) || asset == "index" || asset == "index.html")
                return Task.FromResult(Content(Encoding.UTF8.GetBytes(string.Format(Page, WebUtility.HtmlEncode(_config.Title), _config.Version)), "text/html"));

            // Only plain file names, from <web root>/bin/swagger-ui or <base dir>/swagger-ui.
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // Classic Swashbuckle serves its UI from resources embedded in its own assembly; this
            // stub needs the swagger-ui files on disk and answers 404 for any that are missing.
            var dir = Path.Combine(baseDir, "bin", "swagger-ui");
            if (!Directory.Exists(dir))
                dir = Path.Combine(baseDir, "swagger-ui");
            var file = Path.Combine(dir, asset);
            if (asset != Path.GetFileName(asset) || !File.Exists(file))
                return Task.FromResult(request.CreateResponse(HttpStatusCode.NotFound));

            var ext = Path.GetExtension(asset).ToLowerInvariant();
            var mediaType = ext == ".css" ? "text/css" : ext == ".js" ? "application/javascript"
                : ext == ".png" ? "image/png" : ext == ".html" ? "text/html" : "application/octet-stream";
            return Task.FromResult(Content(File.ReadAllBytes(file), mediaType));
        }

        private static HttpResponseMessage Content(byte[] body, string mediaType)
        {
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(body) };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
            if (mediaType.StartsWith("text/") || mediaType.EndsWith("script"))
                response.Content.Headers.ContentType.CharSet = "utf-8";
            return response;
        }
    }

    internal class RedirectHandler : HttpMessageHandler
    {
        private readonly string _target;

        public RedirectHandler(string target)
        {
            _target = target;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var root = request.GetRequestContext()?.VirtualPathRoot ?? "/";
            var response = request.CreateResponse(HttpStatusCode.Moved);
            response.Headers.Location = new Uri(request.RequestUri, root.TrimEnd('/') + "/" + _target);
            return Task.FromResult(response);
        }
    }
}
