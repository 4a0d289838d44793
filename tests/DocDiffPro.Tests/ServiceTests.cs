/*
 * Exercises three service helpers against real files and a real socket. UsageCounter keeps
 * per-month counts, writes them to an ini file and reads them back; it fails with a line-numbered
 * error on a malformed entry and treats a missing file as empty. Identity creates a device id
 * under the directory given by XDG_DATA_HOME and reloads it together with saved dates.
 * HttpWebRequestHolder is driven through the helpers TempDir, FreePort and Run against a local
 * HttpListener for GET, URL-encoded POST, a UTF-8 character split across writes, and refused
 * connections.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using iTextSimilarity;
using Xunit;

namespace DocDiffPro.Tests
{
    public class ServiceTests
    {
        static string TempDir()
        {
            // A new GUID-named directory per call keeps each test's files apart.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void UsageCounterCountsWritesAndReadsBack()
        {
            string ini = Path.Combine(TempDir(), "DocDiff.ini");
            var counter = new UsageCounter();
            // Two increases for the same year and month merge into one item with count 2, and
            // items come back in the order they were first added.
            counter.Increase(2026, 12);
            counter.Increase(2026, 12);
            counter.Increase(2027, 1);
            Assert.True(counter.WriteFile(ini));

            var loaded = new UsageCounter();
            Assert.True(loaded.LoadFile(ini));
            Assert.Equal(2, loaded.Items.Count);
            Assert.Equal(new[] { 2026, 12, 2 }, new[] { loaded.Items[0].Year, loaded.Items[0].Month, loaded.Items[0].Count });
            Assert.Equal(1, loaded.Items[1].Count);

            // A non-numeric count makes LoadFile return false, with LastError starting with the
            // line number and the offending text.
            File.AppendAllText(ini, "2027-2=many\n");
            Assert.False(loaded.LoadFile(ini));
            Assert.StartsWith("line 4: 2027-2=many", loaded.LastError);

            // A missing file is accepted as an empty counter, so the items from the earlier load
            // do not survive.
            Assert.True(loaded.LoadFile(ini + ".missing"));
            Assert.Empty(loaded.Items);
        }

        [Fact]
        public void IdentityCreatesADeviceIdAndReadsItBack()
        {
            string dataHome = Path.Combine(TempDir(), "share");
            string saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Identity is expected to place its files under XDG_DATA_HOME. The variable is
            // process-wide, so the finally block restores it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            try
            {
                var first = new Identity();
                Assert.True(first.LoadOrCreate());
                Assert.NotEmpty(first.DeviceID);
                Assert.True(File.Exists(Path.Combine(first.DataDir, Identity.IdFileName)));
                first.CreateTime = "2026-12-01";
                first.ValidDate = "2027-12-01";
                Assert.True(first.SaveIni());

                var second = new Identity();
                // The second LoadOrCreate must reuse the saved device id rather than make a new
                // one, and it reads back the dates stored by SaveIni. SerialNum was never set, so
                // it stays empty.
                Assert.True(second.LoadOrCreate());
                Assert.Equal(first.DeviceID, second.DeviceID);
                Assert.Equal("2026-12-01", second.CreateTime);
                Assert.Equal("2027-12-01", second.ValidDate);
                Assert.Empty(second.SerialNum);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
            }
        }

        static int FreePort()
        {
            // Binding to port 0 lets the OS pick an unused port, which is released at once. The
            // refused cases rely on nothing listening on it afterwards.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static HttpWebRequestHolder Run(HttpWebRequestHolder holder)
        {
            var done = new ManualResetEvent(false);
            // OnCompleted is set before Begin so the completion cannot be missed, and the wait
            // fails the test after 10 seconds.
            holder.OnCompleted = obj => done.Set();
            Assert.True(holder.Begin());
            Assert.True(done.WaitOne(10000));
            return holder;
        }

        [Fact]
        public void RequestHolderGetsAndPostsToALocalServer()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            string body = null;
            // 1023 ASCII bytes then a two-byte character, sent in two writes that split it.
            string split = new string('a', 1023) + "é";
            var server = new Thread(() =>
            {
                // Exactly three requests are served, in the order GET, POST, then the split GET.
                for (int i = 0; i < 3; i++)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    string received = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    if (ctx.Request.HttpMethod == "POST") body = received;
                    byte[] reply = Encoding.UTF8.GetBytes(i == 2 ? split : "{\"ver\":\"" + ctx.Request.HttpMethod + "\"}");
                    // The split reply is 1025 bytes. The first write sends 1024 of them and ends
                    // inside "é", and the second write sends the last byte after a 200 ms pause.
                    // Other replies go in one write, followed by an empty one.
                    int first = i == 2 ? 1024 : reply.Length;
                    ctx.Response.OutputStream.Write(reply, 0, first);
                    ctx.Response.OutputStream.Flush();
                    Thread.Sleep(i == 2 ? 200 : 0);
                    ctx.Response.OutputStream.Write(reply, first, reply.Length - first);
                    ctx.Response.Close();
                }
            });
            server.Start();
            try
            {
                var get = new HttpWebRequestHolder();
                Assert.True(get.CreateGet(url + "version.txt"));
                Assert.Equal("{\"ver\":\"GET\"}", Run(get).ResponseData.ToString());

                // The collection from ParseQueryString URL-encodes on ToString, so "a b" is sent
                // as "a+b".
                var query = HttpUtility.ParseQueryString(string.Empty);
                query.Add("dev", "a b");
                query.Add("df2026-12", "3");
                var post = new HttpWebRequestHolder();
                Assert.True(post.Create(url + "identify.php", query));
                Assert.Equal("{\"ver\":\"POST\"}", Run(post).ResponseData.ToString());
                Assert.Equal("dev=a+b&df2026-12=3", body);
                Assert.Equal(HttpStatusCode.OK, post.ResponseStatus);

                var news = new HttpWebRequestHolder();
                Assert.True(news.CreateGet(url + "news.txt"));
                Assert.Equal(split, Run(news).ResponseData.ToString());
            }
            finally
            {
                // The timed join keeps the test from hanging if fewer than three requests arrive.
                server.Join(10000);
                listener.Close();
            }

            var refused = new HttpWebRequestHolder();
            // CreateGet still succeeds here. The refusal surfaces only after Begin, through
            // ErrorMessage and a non-OK status, and OnCompleted is still raised.
            Assert.True(refused.CreateGet("http://127.0.0.1:" + FreePort() + "/"));
            Assert.NotEmpty(Run(refused).ErrorMessage);
            Assert.NotEqual(HttpStatusCode.OK, refused.ResponseStatus);

            var refusedPost = new HttpWebRequestHolder();
            // Unlike GET, Create with form data fails at once on a refused port and reports
            // through ErrorMessage without any Begin.
            Assert.False(refusedPost.Create("http://127.0.0.1:" + FreePort() + "/", HttpUtility.ParseQueryString(string.Empty)));
            Assert.NotEmpty(refusedPost.ErrorMessage);
        }
    }
}
