using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using VeldaRel.Business;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Http;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// The token-free web commands behind the login page, against a loopback listener.
    /// Joins WebCommandTests' collection, since both point the shared server-URL setting at their own listener.
    /// </summary>
    [Collection("Test collection for VeldaRel.Tests.WebCommandTests")]
    public class LoginAccountTests
    {
        static LoginAccountTests()
        {
            if (Environment.GetEnvironmentVariable("appdata") == null)
            {
                Environment.SetEnvironmentVariable("appdata", Path.Combine(Path.GetTempPath(), "veldarel-login-" + Guid.NewGuid().ToString("N")));
            }
        }

        /// <summary>
        /// Serves one request with the given JSON while the command runs; returns the request's path and query.
        /// </summary>
        private static string HandleAgainst(Command cmd, string json)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var served = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var body = Encoding.UTF8.GetBytes(json);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return context.Request.RawUrl;
                });

                UserConfigInfos.Instance().SetServerUrl(url);
                WebServer.Instance().SetServerUrl(url);
                cmd.Handle();

                Assert.True(served.Wait(5000), cmd.GetErrorMessage());
                return served.Result;
            }
        }

        [Fact]
        public void AgencyCodeLookupReturnsTheInstitutionName()
        {
            var cmd = new CommandOfGetThirdName { UriParam = "org-7" };

            var rawUrl = HandleAgainst(cmd, "{\"Success\":true,\"Message\":\"\",\"Result\":\"School 7\"}");

            Assert.Equal("/api/Account/GetThirdName?thirdcode=org-7", rawUrl);
            Assert.Equal(LoadResult.Successed, cmd.LoadResult);
            Assert.Equal("School 7", (string)cmd.Model);
        }

        [Fact]
        public void PasswordRecoverySendsTheAccountAndTheChosenCode()
        {
            var cmd = new CommandOfGetBackPassword
            {
                UriParam = new RetrievePasswordParam { Account = "a@b.cn", AuthCode = "x7k2", AuthCodeToken = "tk" }
            };

            var rawUrl = HandleAgainst(cmd, "{\"Success\":true,\"Message\":\"\",\"Result\":\"sent\"}");

            Assert.StartsWith("/api/Account/RetrievePassword?account=a", rawUrl);
            Assert.EndsWith("&authCode=x7k2&authCodeToken=tk", rawUrl);
            Assert.Equal(LoadResult.Successed, cmd.LoadResult);
        }
    }
}
