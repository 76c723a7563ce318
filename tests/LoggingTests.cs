/*
 * Checks that in a Debug build the adapter's log server answers a local HTTP request with an HTML
 * page that then carries a line passed to SendString. The response is read in chunks until the
 * marker shows up, the stream ends, one read stalls for 5 s, or 10 s pass.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using MultichannelAsioRenderer;
using Xunit;

namespace Tests
{
    // In a Debug build the adapter starts the log server: every page but /statistics is a live log stream.
    public class LoggingTests
    {
        [Fact]
        public async Task ALineSentToTheLogServerReachesAConnectedBrowser()
        {
            TestSetup.Init();
            Assert.True(Utilities.UtilityFunctions.IsDebug());
            Logging.LoggingWebServerBase server = AudioAdapter.Instance._LOGSRV;
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:8089/");
            request.Timeout = 5000;
            using (var response = await request.GetResponseAsync())
            using (var stream = response.GetResponseStream())
            {
                // A fresh GUID keeps earlier log lines from matching.
                string marker = "log line " + Guid.NewGuid();
                server.SendString(marker);
                var received = new StringBuilder();
                var chunk = new byte[4096];
                DateTime end = DateTime.Now.AddSeconds(10);
                while (!received.ToString().Contains(marker) && DateTime.Now < end)
                {
                    Task<int> read = stream.ReadAsync(chunk, 0, chunk.Length);
                    // A read that gives 0 means the server closed the stream.
                    if (await Task.WhenAny(read, Task.Delay(5000)) != read || await read == 0)
                    {
                        break;
                    }
                    received.Append(Encoding.UTF8.GetString(chunk, 0, await read));
                }
                // The page head comes before any log line.
                Assert.StartsWith("<!DOCTYPE html>", received.ToString());
                Assert.Contains(marker, received.ToString());
            }
        }
    }
}
