// Stand-in for classic Swashbuckle (Web API 2): the Swagger 2.0 document built from the ApiExplorer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Web.Http.Routing;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Swashbuckle.Application
{
    internal class SwaggerDocsHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _config;
        private Dictionary<string, XElement> _members;

        public SwaggerDocsHandler(HttpConfiguration httpConfig, SwaggerDocsConfig config)
        {
            _httpConfig = httpConfig;
            _config = config;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var version = request.GetRouteData().Values["apiVersion"] as string;
            if (version != _config.Version)
                return Task.FromResult(request.CreateErrorResponse(HttpStatusCode.NotFound, "Unknown API version: " + version));
            var json = new DocumentBuilder(_httpConfig, LoadXmlComments()).Build(request, _config).ToString();
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            });
        }

        /// <summary>Member name -> member element of the XML documentation files, once they can be read.</summary>
        private Dictionary<string, XElement> LoadXmlComments()
        {
            if (_members != null)
                return _members;
            var members = new Dictionary<string, XElement>();
            bool complete = true;
            foreach (var configured in _config.XmlCommentsPaths)
            {
                var path = configured.Replace('\\', Path.DirectorySeparatorChar);
                if (!File.Exists(path))
                {
                    complete = false;
                    continue;
                }
                foreach (var member in XDocument.Load(path).Descendants("member"))
                    members[(string)member.Attribute("name") ?? ""] = member;
            }
            if (complete)
                _members = members;
            return members;
        }
    }

    internal class DocumentBuilder
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly Dictionary<string, XElement> _members;
        private readonly IContractResolver _resolver;
        private readonly JObject _definitions = new JObject();

        public DocumentBuilder(HttpConfiguration httpConfig, Dictionary<string, XElement> members)
        {
            _httpConfig = httpConfig;
            _members = members;
            _resolver = httpConfig.Formatters.JsonFormatter?.SerializerSettings.ContractResolver ?? new DefaultContractResolver();
        }

        public JObject Build(HttpRequestMessage request, SwaggerDocsConfig config)
        {
            var paths = new JObject();
            foreach (var api in _httpConfig.Services.GetApiExplorer().ApiDescriptions)
            {
                var path = "/" + api.RelativePath.Split('?')[0].Trim('/');
                var pathItem = paths[path] as JObject ?? (JObject)(paths[path] = new JObject());
                var method = api.HttpMethod.Method.ToLowerInvariant();
                if (pathItem[method] == null)
                    pathItem[method] = Operation(api, path);
            }
            var root = request.GetRequestContext()?.VirtualPathRoot ?? "/";
            return new JObject
            {
                ["swagger"] = "2.0",
                ["info"] = new JObject { ["version"] = config.Version, ["title"] = config.Title },
                ["host"] = request.RequestUri.Authority,
                ["basePath"] = root.Length > 1 ? root.TrimEnd('/') : "/",
                ["schemes"] = new JArray(request.RequestUri.Scheme),
                ["paths"] = paths,
                ["definitions"] = _definitions
            };
        }

        private JObject Operation(ApiDescription api, string path)
        {
            var action = api.ActionDescriptor;
            var controller = action.ControllerDescriptor.ControllerName;
            var method = (action as ReflectedHttpActionDescriptor)?.MethodInfo;
            var member = method == null ? null : Member("M:" + XmlName(method.DeclaringType) + "." + method.Name
                + (method.GetParameters().Length == 0 ? "" : "(" + string.Join(",", method.GetParameters().Select(p => XmlName(p.ParameterType))) + ")"));

            var parameters = new JArray();
            bool hasBody = false;
            foreach (var p in api.ParameterDescriptions)
            {
                var type = p.ParameterDescriptor?.ParameterType ?? typeof(string);
                var complex = _resolver.ResolveContract(type) as JsonObjectContract;
                var description = Text(member?.Elements("param").FirstOrDefault(e => (string)e.Attribute("name") == p.Name));
                if (p.Source == ApiParameterSource.FromBody || (p.Source == ApiParameterSource.Unknown && complex != null))
                {
                    hasBody = true;
                    parameters.Add(WithDescription(new JObject
                    {
                        ["name"] = p.Name, ["in"] = "body", ["required"] = true, ["schema"] = Schema(type)
                    }, description));
                }
                else if (complex != null)
                {
                    foreach (var prop in complex.Properties.Where(x => !x.Ignored && x.Writable && _resolver.ResolveContract(x.PropertyType) is JsonPrimitiveContract))
                        parameters.Add(WithDescription(Merge(new JObject { ["name"] = prop.PropertyName, ["in"] = "query", ["required"] = false }, prop.PropertyType), PropertySummary(prop)));
                }
                else
                {
                    bool inPath = path.Contains("{" + p.Name + "}");
                    parameters.Add(WithDescription(Merge(new JObject
                    {
                        ["name"] = p.Name, ["in"] = inPath ? "path" : "query",
                        ["required"] = inPath || p.ParameterDescriptor?.IsOptional == false
                    }, type), description));
                }
            }

            // Every operation gets a single 200 response, with a schema only when the action has a
            // serializable result type; classic Swashbuckle instead gives an action without a
            // response type a 204 No Content response.
            var ok = new JObject { ["description"] = "OK" };
            var responseType = api.ResponseDescription?.ResponseType ?? api.ResponseDescription?.DeclaredType;
            if (responseType != null && !typeof(IHttpActionResult).IsAssignableFrom(responseType)
                && !typeof(HttpResponseMessage).IsAssignableFrom(responseType))
                ok["schema"] = Schema(responseType);

            // Here produces lists only application/json, and consumes is set only when there is a
            // body; classic Swashbuckle fills both from the media types of the configuration's
            // formatters, which with the default formatters also include XML.
            var operation = new JObject
            {
                ["tags"] = new JArray(controller),
                ["summary"] = Text(member?.Element("summary")) ?? "",
                ["operationId"] = controller + "_" + action.ActionName,
                ["produces"] = new JArray("application/json"),
                ["parameters"] = parameters,
                ["responses"] = new JObject { ["200"] = ok }
            };
            if (hasBody)
                operation["consumes"] = new JArray("application/json");
            return operation;
        }

        /// <summary>JSON schema of a type: primitives inline, objects as definitions.</summary>
        private JObject Schema(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return new JObject { ["type"] = "integer", ["format"] = "int32", ["enum"] = new JArray(Enum.GetValues(type).Cast<object>().Select(v => Convert.ToInt64(v))) };
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return Simple("boolean", null);
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32:
                    return Simple("integer", "int32");
                case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64: return Simple("integer", "int64");
                case TypeCode.Single: return Simple("number", "float");
                case TypeCode.Double: case TypeCode.Decimal: return Simple("number", "double");
                case TypeCode.DateTime: return Simple("string", "date-time");
                case TypeCode.String: case TypeCode.Char: return Simple("string", null);
            }
            if (type == typeof(Guid)) return Simple("string", "uuid");
            if (type == typeof(DateTimeOffset)) return Simple("string", "date-time");
            if (type == typeof(byte[])) return Simple("string", "byte");
            if (type == typeof(TimeSpan) || type == typeof(Uri)) return Simple("string", null);

            var contract = _resolver.ResolveContract(type);
            if (contract is JsonDictionaryContract dictionary)
                return new JObject { ["type"] = "object", ["additionalProperties"] = Schema(dictionary.DictionaryValueType ?? typeof(object)) };
            if (contract is JsonArrayContract array)
                return new JObject { ["type"] = "array", ["items"] = Schema(array.CollectionItemType ?? typeof(object)) };
            if (!(contract is JsonObjectContract obj) || type == typeof(object))
                return new JObject { ["type"] = "object" };

            var name = DefinitionName(type);
            if (_definitions[name] == null)
            {
                var properties = new JObject();
                var definition = new JObject { ["type"] = "object", ["properties"] = properties };
                _definitions[name] = definition;
                foreach (var prop in obj.Properties.Where(p => !p.Ignored))
                    properties[prop.PropertyName] = WithDescription(Schema(prop.PropertyType), PropertySummary(prop));
                WithDescription(definition, Text(Member("T:" + XmlName(type))?.Element("summary")));
            }
            return new JObject { ["$ref"] = "#/definitions/" + name };
        }

        private JObject Merge(JObject parameter, Type type)
        {
            parameter.Merge(Schema(type));
            return parameter;
        }

        private static JObject Simple(string type, string format)
        {
            var schema = new JObject { ["type"] = type };
            if (format != null)
                schema["format"] = format;
            return schema;
        }

        private string PropertySummary(JsonProperty prop)
        {
            return prop.DeclaringType == null ? null
                : Text(Member("P:" + XmlName(prop.DeclaringType) + "." + prop.UnderlyingName)?.Element("summary"));
        }

        private static JObject WithDescription(JObject target, string description)
        {
            if (!string.IsNullOrEmpty(description))
                target["description"] = description;
            return target;
        }

        private XElement Member(string name)
        {
            return _members.TryGetValue(name, out var member) ? member : null;
        }

        private static string Text(XElement element)
        {
            return element == null ? null : Regex.Replace(element.Value, @"\s+", " ").Trim();
        }

        private static string DefinitionName(Type type)
        {
            if (!type.IsGenericType)
                return type.Name;
            return Regex.Replace(type.Name, "`\\d+", "") + "Of" + string.Join("And", type.GetGenericArguments().Select(DefinitionName));
        }

        /// <summary>A type's name as the C# compiler writes it in XML documentation member names.</summary>
        private static string XmlName(Type type)
        {
            if (type.IsArray)
                return XmlName(type.GetElementType()) + "[]";
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return Regex.Replace(type.GetGenericTypeDefinition().FullName, "`\\d+", "").Replace('+', '.')
                    + "{" + string.Join(",", type.GetGenericArguments().Select(XmlName)) + "}";
            return (type.FullName ?? type.Name).Replace('+', '.');
        }
    }
}
