using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using VeldaRel.Business;
using VeldaRel.Business.Account;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Http;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// Web commands against a loopback listener that the server-URL setting points at, and the
    /// SQLite stores of recent accounts, agency codes and tags. They share the "appdata" collection,
    /// since setting %appdata% here would move the log file under a test that is writing it.
    /// </summary>
    [Collection("appdata")]
    public class WebCommandTests
    {
        static WebCommandTests()
        {
            // User.ini and the database live under %appdata%; a fresh folder per run.
            Environment.SetEnvironmentVariable("appdata", Path.Combine(Path.GetTempPath(), "veldarel-web-" + Guid.NewGuid().ToString("N")));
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
        public void LoginReturnsTheAccountTheServerSends()
        {
            var cmd = new CommandOfGoLogin { UriParam = new LoginParams { Account = "teacher1", Password = "secret" } };

            var rawUrl = HandleAgainst(cmd, "{\"Success\":true,\"Message\":\"\",\"Result\":{\"Token\":\"tok-1\",\"Account\":\"teacher1\"}}");

            Assert.StartsWith("/api/Account/LoginBySoft2?account=teacher1&password=", rawUrl);
            Assert.Equal(LoadResult.Successed, cmd.LoadResult);
            Assert.Equal("tok-1", ((AccountModel)cmd.Model).Token);
        }

        [Fact]
        public void RefusedLoginFailsWithTheServersMessage()
        {
            var cmd = new CommandOfGoLogin { UriParam = new LoginParams { Account = "teacher1", Password = "wrong" } };

            HandleAgainst(cmd, "{\"Success\":false,\"Message\":\"密码错误\",\"Result\":null}");

            Assert.Equal(LoadResult.Failed, cmd.LoadResult);
            Assert.Equal("密码错误", cmd.GetErrorMessage());
        }

        [Fact]
        public void SuccessWithoutResultCountsAsFailed()
        {
            var cmd = new CommandOfGoLogin { UriParam = new LoginParams { Account = "teacher1", Password = "secret" } };

            HandleAgainst(cmd, "{\"Success\":true,\"Message\":\"\",\"Result\":null}");

            Assert.Equal(LoadResult.Failed, cmd.LoadResult);
        }

        [Fact]
        public void SavingAKnownAccountReplacesItsPassword()
        {
            var store = UserAccountDatabase.Instance();
            store.Insert(new UserInfo { Account = "acc-a", Password = "old", LastTime = DateTime.Now.AddMinutes(-1) });
            store.Insert(new UserInfo { Account = "acc-a", Password = "new", LastTime = DateTime.Now });

            Assert.Single(store.SelectAll().Where(t => t.Account == "acc-a"));
            Assert.Equal("new", store.GetLastOne().Password);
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

        [Fact]
        public void ClientsCloseAtExitBeforeLogin()
        {
            // App.OnExit disposes the web clients before it starts the update installer; before
            // login no upload address is known.
            UserConfigInfos.Instance().UploadAddress = null;

            new WebServer().Dispose();
        }

        [Fact]
        public void AgencyCodeIsFoundByCode()
        {
            AgencyCodeDatabase.Instance().Insert(new AgencyCodeInfo { Code = "org-7", Name = "School 7", LastTime = DateTime.Now });

            Assert.Equal("School 7", AgencyCodeDatabase.Instance().Select("org-7").Name);
        }

        [Fact]
        public void TagsAreKeptPerAccountWithoutRepeats()
        {
            var store = TagRecordDatabase.Instance();
            store.Insert(new[] { "math", "geometry" }, 11);
            store.Insert(new[] { "math" }, 11);
            store.Insert(new[] { "history" }, 12);

            var tags = store.SelectAll(20, 11).Select(t => t.Tag).OrderBy(t => t);

            Assert.Equal(new[] { "geometry", "math" }, tags);
        }

        [Fact]
        public void StatisticsRowsKeepTheServersFields()
        {
            // Without the token path, whose 504 box names WPF types; the reply is read the same way.
            var cmd = new CommandOfGetClassCourseWatchListOfMyClassInTeacher { UriParam = new ClassCourseDetailsParams { ClassId = 3, CourseId = 9 }, WithoutToken = true };

            HandleAgainst(cmd, "{\"Success\":true,\"Message\":\"\",\"Result\":[{\"Date\":\"2016-05-01\",\"Count\":4}]}");

            var row = ((System.Collections.Generic.IList<ClassCourseWatchModel>)cmd.Model).Single();
            Assert.Equal("2016-05-01", row.Fields["Date"].ToString());
            Assert.Equal("4", row.Fields["Count"].ToString());
        }

        [Fact]
        public void ShortLastPageOfNeNoticesReportsAllLoaded()
        {
            // The notice viewer stops asking for more pages only on AllLoaded.
            var cmd = new CommandOfLoadNeNoticeList { DeliveryParam = new NeNoticeParams { AccountId = 1, PageIndex = 2, PageSize = 10, TypeCode = 1 } };

            HandleAgainst(cmd, "{\"Success\":true,\"Message\":\"\",\"Result\":{\"PageIndex\":2,\"PageSize\":10,\"TotalCount\":11,\"Items\":[{\"ClassTeaStuId\":5,\"Status\":0}]}}");

            Assert.Equal(LoadResult.AllLoaded, cmd.LoadResult);
            Assert.Single(((PagedList<NeNoticeModel>)cmd.Model).Items);
        }
    }
}
