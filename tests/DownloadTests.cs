/*
 * Tests the prerequisite service client against LoopbackServer. The client sends a
 * GetPrerequisiteMappings request, and the server echoes each requested Component id back with a
 * File that carries a fixed DownloadURL. The test checks both the single request sent and the
 * reply the client parsed.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace WixInstallBA.Tests
{
    /// <summary>
    /// The download sources of prerequisite packages, through the prerequisite service, a
    /// loopback server here.
    /// </summary>
    public class DownloadTests
    {
        /// <summary>
        /// Answers a GetPrerequisiteMappings call as the prerequisite service does: each queried
        /// Component comes back with a File whose DownloadURL is the given one.
        /// </summary>
        private static void AnswerMappings(HttpListenerContext context, string request, string downloadUrl)
        {
            // Takes every Component id from the raw request body. For example, a request for
            // VCRT-14 gives one Component holding one File.
            string components = string.Concat(Regex.Matches(request, "<Component id=\"([^\"]*)\"").Cast<Match>()
                .Select(m => $"<Component id=\"{m.Groups[1].Value}\"><File DownloadURL=\"{downloadUrl}\"/></Component>"));
            // The inner PrerequisiteMappings resets the namespace to none, so its elements are
            // unqualified, like those that Query builds.
            LoopbackServer.Reply(context, "text/xml; charset=utf-8",
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                "<GetPrerequisiteMappingsResponse xmlns=\"http://www.prerequisites.example/\"><GetPrerequisiteMappingsResult>" +
                $"<PrerequisiteMappings xmlns=\"\"><Components>{components}</Components></PrerequisiteMappings>" +
                "</GetPrerequisiteMappingsResult></GetPrerequisiteMappingsResponse></s:Body></s:Envelope>");
        }

        private static XmlElement Query(string prerequisiteId)
        {
            var document = new XmlDocument();
            // The id is placed into the XML as it is, so it must not contain characters that need
            // escaping.
            document.LoadXml($"<PrerequisiteMappings><Components><Component id=\"{prerequisiteId}\"/></Components></PrerequisiteMappings>");
            return document.DocumentElement;
        }

        [Fact]
        public void ThePrerequisiteServiceMapsAComponentToItsDownloadUrl()
        {
            // The server starts listening in its constructor, before the client is made.
            using (var server = new LoopbackServer((context, request) => AnswerMappings(context, request, LoopbackServer.Address + "/files/vcredist.exe")))
            using (var client = new PrerequisiteServiceClient())
            {
                XmlElement reply = client.GetPrerequisiteMappings(Query("VCRT-14"));
                client.Close();

                // Exactly one request is expected, and it must carry the queried id.
                Assert.Contains("<Component id=\"VCRT-14\"", server.Requests.Single());
                var file = (XmlElement)reply.GetElementsByTagName("File")[0];
                // The File is checked to sit under the Component that was asked for.
                Assert.Equal("VCRT-14", ((XmlElement)file.ParentNode).GetAttribute("id"));
                Assert.Equal(LoopbackServer.Address + "/files/vcredist.exe", file.GetAttribute("DownloadURL"));
            }
        }
    }
}
