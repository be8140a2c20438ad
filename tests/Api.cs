/*
 * Helpers through which the tests call the running service over HTTP, run one at a time as the
 * assembly attribute requires: Send blocks for the raw status code and body, and Ok requires a 200
 * and parses the body as JSON.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ePracownik.Tests
{
    /// <summary>
    /// Wywołania uruchomionej usługi (adres z EPRACOWNIK_URL, domyślnie http://127.0.0.1:8080/).
    /// </summary>
    public static class Api
    {
        public const string Key = "YOUR_SECURITY_KEY";

        static readonly HttpClient client = new HttpClient
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("EPRACOWNIK_URL") ?? "http://127.0.0.1:8080/"),
            Timeout = TimeSpan.FromMinutes(5)
        };

        public static (int Status, string Body) Send(string method, string path, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), path);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = client.SendAsync(request).Result;
            return ((int)response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        public static JToken Ok(string method, string path, object body = null)
        {
            var (status, text) = Send(method, path, body);
            if (status != 200)
                throw new Exception($"{method} {path}: {status} {text}");
            // DateParseHandling.None keeps date strings as written, so tests can compare values
            // such as "2027-04-10T00:00:00" exactly rather than getting DateTime tokens.
            return JsonConvert.DeserializeObject<JToken>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }
    }
}
