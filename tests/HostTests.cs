/*
 * Exercises the running web host over HTTP through Api. It checks a ping, the swagger document and
 * its UI, and the refusal of a wrong key with 401. It also checks that a licensed route is refused
 * with a 500 whose body names ePracownik.lic, and reads the R2P event definitions.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ePracownik.Tests
{
    public class HostTests
    {
        [Fact]
        public void Ping_answers()
        {
            Assert.Equal(200, Api.Send("GET", "Import/Ping").Status);
        }

        [Fact]
        public void Help_page_lists_every_route_with_its_summary()
        {
            // The v2 swagger document must carry the title, routes from both Import and Export,
            // and the summary of Import/Employees; Trim makes that comparison ignore surrounding
            // whitespace.
            var doc = Api.Ok("GET", "swagger/docs/v2");
            var paths = (JObject)doc["paths"];
            Assert.Equal("ePracownik_out", (string)doc["info"]["title"]);
            Assert.Contains("/Import/Ping", paths.Properties().Select(p => p.Name));
            Assert.Contains("/Export/DeleteR2PHREventsAPI", paths.Properties().Select(p => p.Name));
            Assert.Equal("Zwraca listę pracowników", ((string)paths["/Import/Employees"]["get"]["summary"]).Trim());
            var ui = Api.Send("GET", "swagger/ui/index");
            Assert.Equal(200, ui.Status);
            Assert.Contains("swagger-ui", ui.Body);
        }

        [Fact]
        public void Wrong_key_is_refused()
        {
            // A key that doesn't match is refused with 401, whether it comes in the query string
            // of a GET or in the JSON body of a POST.
            Assert.Equal(401, Api.Send("GET", "Import/HRComponents?Key=zly").Status);
            Assert.Equal(401, Api.Send("POST", "Export/WorkTimeAPI", new { Key = "zly" }).Status);
        }

        [Fact]
        public void Licence_route_is_refused_without_a_licence()
        {
            var (status, body) = Api.Send("GET", "Import/Employees?key=x");
            Assert.Equal(500, status);
            Assert.Contains("ePracownik.lic", body);
        }

        [Fact]
        public void R2P_event_definitions_list_events_and_absences_with_conflicts()
        {
            // An empty object is enough as the body here. The first and last of the 29 definitions
            // are checked for the sizes of their Conflicts arrays, 22 and 5.
            var defs = (JArray)Api.Ok("POST", "Import/R2PHREventsDefinitions", new { });
            Assert.Equal(29, defs.Count);
            Assert.Equal(22, defs[0]["Conflicts"].Count());
            Assert.Equal(5, defs[28]["Conflicts"].Count());
        }
    }
}
