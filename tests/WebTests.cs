/*
 * Exercises the game's web code (Patreon sign-in, the JSON record store, file-host folders and
 * uploads, bug reports and remote config) against a loopback HTTP server from WebStandIn, judging
 * results mostly by text found in the captured console. Each test instance starts its own server
 * and folder, repoints WEB_STANDIN and PERSISTENT_DATA_PATH at them and captures Console.Out, and
 * Dispose puts all of this back. Game-side async work only moves when PlayerLoopHost.RunFrame is
 * called, so tests either pump frames in real time (Until, Done) or jump ahead in game time
 * (Frames). For sign-in the test plays the browser: it catches the URL the game opens, asks the
 * server for it without following redirects, and replays the issued code and state to the listener
 * on loopback port 8080.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Player;
using PRIRETRO;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Zenject;
using Environment = System.Environment;

namespace Tests
{
    // Each test gets a fresh loopback stand-in (WEB_STANDIN points at it); the console (game logs, stand-in lines) is kept in Log.
    public class WebTests : IDisposable
    {
        /// <summary>
        /// Read during field initialization, before the constructor overwrites them, so Dispose can
        /// restore them; an unset variable reads as null, and setting null later removes it again.
        /// </summary>
        readonly string _oldWeb = Environment.GetEnvironmentVariable("WEB_STANDIN"), _oldSaves = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
        readonly TextWriter _oldOut = Console.Out;
        readonly StringWriter _out = new StringWriter();
        /// <summary>
        /// Port 0 and a GUID-named temp folder give every test instance its own server and files,
        /// so nothing seeded or uploaded by one test is seen by another.
        /// </summary>
        readonly WebStandIn.Server _web = WebStandIn.Server.Start(0, Path.Combine(Path.GetTempPath(), "web-" + Guid.NewGuid().ToString("N")));

        public WebTests()
        {
            Environment.SetEnvironmentVariable("WEB_STANDIN", _web.Url);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(_web.Folder, "saves"));
            // From here on game logs and server lines written through Console land in _out and are
            // read back through Log.
            Console.SetOut(_out);
        }

        public void Dispose()
        {
            try { Listener(""); } catch (SocketException) { } // frees a sign-in listener a failed test left waiting on its port
            Console.SetOut(_oldOut);
            PlayerLoopHost.Reset();
            _web.Dispose();
            Environment.SetEnvironmentVariable("WEB_STANDIN", _oldWeb);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _oldSaves);
        }

        /// <summary>
        /// Console.Out is now the synchronized wrapper that SetOut installs, whose writes lock on
        /// that same object, so this snapshot cannot interleave with a write from another thread.
        /// </summary>
        string Log { get { lock (Console.Out) return _out.ToString(); } }

        /// <summary>
        /// Seeds the server's folder; a nested name such as "gofile/root/.folder.json" creates
        /// gofile/root first. Returns the full path.
        /// </summary>
        string Keep(string name, string text)
        {
            var file = Path.Combine(_web.Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        // A caller's loop: frames run while outside I/O keeps pace in real time.
        static bool Until(Func<bool> done, double seconds = 15)
        {
            // The condition is tested before each frame, and the final done() after the loop lets
            // a condition met right at the deadline still pass. Called with a condition that is
            // always false, it is simply a real-time wait that keeps frames running.
            for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < seconds;)
            {
                PlayerLoopHost.RunFrame();
                // The short sleep gives socket and HTTP work on other threads time to progress
                // between frames.
                Thread.Sleep(1);
            }
            return done();
        }

        static T Done<T>(UniTask<T> task)
        {
            var awaiter = task.GetAwaiter();
            Assert.True(Until(() => awaiter.IsCompleted), "still waiting");
            // GetResult rethrows a faulted task's exception, which is how the upload tests see the
            // thrown Exception through Done.
            return awaiter.GetResult();
        }

        // Game time only, frame by frame with no real pause: for the sign-in's minutes-long timeout.
        static void Frames(double seconds)
        {
            // Runs seconds / DeltaTime frames, rounded up; for example, if DeltaTime were 0.02,
            // Frames(300) would run 15000 frames and take no real waiting.
            for (var i = 0; i < seconds / PlayerLoopHost.DeltaTime; i++) PlayerLoopHost.RunFrame();
        }

        static bool PortFree()
        {
            // Binding port 8080 succeeds only once the sign-in listener has let it go.
            try { var listener = new TcpListener(IPAddress.Loopback, 8080); listener.Start(); listener.Stop(); return true; }
            catch (SocketException) { return false; }
        }

        static void Loop()
        {
            // Tests that call game code directly, without GameRunner, need a freshly installed
            // player loop so that their async work advances on RunFrame.
            PlayerLoopHost.Reset();
            PlayerLoopHost.Install();
        }

        // What a browser sends the sign-in listener on the loopback port, e.g. query "code=C&state=S".
        static void Listener(string query)
        {
            // Throws SocketException when nothing is listening on the port.
            using var tcp = new TcpClient("127.0.0.1", 8080);
            tcp.GetStream().Write(Encoding.ASCII.GetBytes("GET /?" + query + " HTTP/1.1\r\nHost: localhost:8080\r\n\r\n"));
            // Reading to the end blocks until the listener closes the connection, so its handling
            // of the request is finished when this returns.
            new StreamReader(tcp.GetStream()).ReadToEnd();
        }

        // The browser on the opened sign-in page: the stand-in issues a code, the redirect (e.g. "code={0}&state={1}") goes to the listener.
        void Browser(string url, string redirect)
        {
            // Keeps the path and query of the real sign-in URL but sends it to the local server,
            // naming the intended host in a header.
            var ask = new HttpRequestMessage(HttpMethod.Get, _web.Url + new Uri(url).PathAndQuery);
            ask.Headers.Add("X-Original-Host", "www.patreon.com");
            // Redirects are not followed, so the 302's Location header can be read directly.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var issued = HttpUtility.ParseQueryString(http.Send(ask).Headers.Location.Query);
            // {0} is filled with the issued code and {1} with the issued state.
            Listener(string.Format(redirect, issued["code"], issued["state"]));
        }

        [Fact]
        public void Patreon_sign_in_follows_the_browser_to_the_loopback_port_then_gets_a_token_and_the_identity()
        {
            Keep("identity.json", "{\"full_name\":\"Ada Patron\",\"email\":\"ada@example.org\"}");
            using var game = GameRunner.Start("MainMenu");
            game.Click("PatreonLogin");
            // The logged identity must be exactly this object, so the email in the seeded file
            // must not appear in it.
            Assert.True(Until(() => Log.Contains("{\"full_name\":\"Ada Patron\"}")), Log);
            Assert.Contains("OpenURL: https://www.patreon.com/oauth2/authorize?response_type=code", Log);
            // Single demands exactly one line ending in "-> 302", and that line must be the
            // authorize request.
            Assert.Contains("oauth2/authorize?", Log.Split('\n').Single(l => l.EndsWith("-> 302")));
            Assert.Contains("TOKEN received: True", Log);
        }

        [Fact]
        public void Patreon_second_try_after_an_unanswered_one_goes_on_and_gets_the_token()
        {
            Keep("identity.json", "{\"full_name\":\"Ada Patron\"}");
            using var game = GameRunner.Start("MainMenu");
            Environment.SetEnvironmentVariable("WEB_STANDIN", null); // the first try's browser gets no answer
            game.Click("PatreonLogin");
            // Gives the first, unanswered try a second to get going before the server is made
            // reachable again.
            game.Wait(1);
            Environment.SetEnvironmentVariable("WEB_STANDIN", _web.Url);
            game.Click("PatreonLogin");
            Assert.True(Until(() => Log.Contains("TOKEN received: True")), Log);
            // The log has to record a SocketException, and the second try must still reach the
            // token.
            Assert.Contains("SocketException", Log);
        }

        /// <summary>
        /// Accepted: the exact state, also in any order and with extra parameters. Rejected: a
        /// state with an extra character, an empty state, or no state.
        /// </summary>
        [Theory]
        [InlineData("code={0}&state={1}", true)]
        [InlineData("state={1}&code={0}&scope=identity", true)]
        [InlineData("code={0}&state={1}0", false)]
        [InlineData("code={0}&state=", false)]
        [InlineData("code={0}", false)]
        public void Patreon_takes_the_code_only_from_a_redirect_carrying_its_state(string redirect, bool token)
        {
            Loop();
            // The handler runs as soon as the game opens the page, acting as the browser.
            Application.urlOpened += url => Browser(url, redirect);
            var patreon = new Patreon();
            patreon.ConnectAsync().Forget();
            // Waits up to 15 seconds where a token is expected and only 1 second where none should
            // come.
            Assert.Equal(token, Until(() => Log.Contains("TOKEN received: True"), token ? 15 : 1));
            // The token endpoint must be called only when the redirect's state matched.
            Assert.Equal(token, Log.Contains("/api/oauth2/token?"));
            // With no code the wait ends at the five-minute timeout.
            if (!token) { Frames(300); Assert.Contains("Patreon token cancelled", Log); }
            patreon.Cancel();
        }

        [Fact]
        public void Patreon_waits_minutes_for_the_browser_and_frees_its_port_at_the_timeout_or_a_cancel()
        {
            Loop();
            string page = null;
            Application.urlOpened += url => page = url;
            var patreon = new Patreon();
            patreon.Cancel(); // before any connect
            patreon.ConnectAsync().Forget();
            Frames(11); // logging in and approving takes the user more than ten seconds
            Browser(page, "code={0}&state={1}");
            Assert.True(Until(() => Log.Contains("TOKEN received: True") && Log.Contains("\"type\":\"user\"")), Log);

            patreon.ConnectAsync().Forget(); // the browser never comes back
            // 301 seconds of game time goes just beyond the five-minute wait.
            Frames(301);
            // Up to two real seconds are allowed for the listener to release port 8080.
            Assert.True(Until(PortFree, 2), Log);
            patreon.ConnectAsync().Forget();
            // Lets the new listener start before the cancel arrives.
            Until(() => false, 0.2);
            patreon.Cancel();
            Assert.True(Until(PortFree, 2), Log);
        }

        [Theory]
        [InlineData(true)] // the token endpoint answers 400 to a code it never issued
        [InlineData(false)] // no connection
        public void Patreon_takes_no_token_from_an_error_status_or_a_failed_connection(bool reachable)
        {
            Loop();
            string page = null;
            Application.urlOpened += url => page = url;
            new Patreon().ConnectAsync().Forget();
            // Removed only after ConnectAsync has opened the page, so the page is still captured
            // while the later token request has no server to reach.
            if (!reachable) Environment.SetEnvironmentVariable("WEB_STANDIN", null);
            Until(() => false, 0.2);
            // The state is taken from the opened page, so the code is the only thing the token
            // endpoint can reject.
            Listener("code=MADEUP&state=" + HttpUtility.ParseQueryString(new Uri(page).Query)["state"]);
            // Each check moves game time forward by ten seconds, and the loop ends as soon as any
            // "TOKEN received" line shows up.
            Assert.True(Until(() => { Frames(10); return Log.Contains("TOKEN received"); }), Log); // the wait ends at the timeout
            Assert.Contains("TOKEN received: False", Log);
            Assert.DoesNotContain("NullReferenceException", Log);
        }

        [Fact]
        public void Web_helpers_store_read_and_upload_through_the_stand_in()
        {
            Loop();
            var json = new List<float>();
            // Progress callbacks are collected so the last reported value can be checked as 1.
            Assert.Equal(UnityWebRequest.Result.Success, Done(JSONBlob.UpdateJson("{\"version\":\"9.9\",\"downloadLinks\":[]}", "rec", CancellationToken.None, p => json.Add(p.progress))));
            Assert.Equal(1f, json.Last());
            Assert.Equal("9.9", Done(JSONBlob.GetAndDeserialize<PRIRETROJson>("rec", CancellationToken.None)).version);

            // The file host needs an existing root folder before a child folder can be made under
            // it.
            Keep("gofile/root/.folder.json", "{\"id\":\"root\",\"childs\":[],\"contents\":{}}");
            var server = Done(GOFile.GetUploadURLServer());
            var folder = Done(GOFile.CreateFolder("root", "saves", CancellationToken.None)).data;
            Assert.Equal(("saves", "root"), (folder.name, folder.parentFolder));
            Assert.True(Done(GOFile.SetFolderOptions(folder.id, GOFile.SetFolderOption.DESCRIPTION, "Backups", CancellationToken.None)));
            // This overload uploads the given text under the given file name, not a file from
            // disk.
            var text = Done(GOFile.PostUpload<GOFileUploadResponse>("{\"slot\":1}", "slot.json", folder.id, CancellationToken.None)).data;
            var path = Path.Combine(_web.Folder, "save.dat");
            File.WriteAllText(path, "DATA");
            var progress = new List<(string, float)>();
            var file = Done(GOFile.PostUpload<GOFileUploadResponse>(path, folder.id, CancellationToken.None, p => progress.Add((p.ActionName, p.progress)))).data;
            // The path upload must use the same upload server that GetUploadURLServer returned.
            Assert.Equal(server, GOFile.upServerName);
            Assert.Equal(("Upload file to gofile save.dat", 1f), progress.Last());

            var content = Done(GOFile.GetFileAndDeserialize<JObject>(folder.id, CancellationToken.None))["data"];
            Assert.Equal("Backups", (string)content["description"]);
            // The folder's contents must list both uploads, in upload order, under the file ids
            // the uploads returned.
            Assert.Equal(new[] { (text.fileId, "slot.json"), (file.fileId, "save.dat") },
                ((JObject)content["contents"]).Properties().Select(p => (p.Name, (string)p.Value["name"])));
            // The text upload is kept on disk under gofile, then the folder id, then its file
            // name.
            Assert.Equal("{\"slot\":1}", File.ReadAllText(Path.Combine(_web.Folder, "gofile", folder.id, "slot.json")));
            // Root's childs must hold exactly the new folder.
            Assert.Equal(folder.id, (string)Done(GOFile.GetFileAndDeserialize<JObject>("root", CancellationToken.None))["data"]["childs"].Single());
        }

        [Theory]
        [InlineData(null, "File doesnt exist")]
        [InlineData("", "Cannot read bytes from file ")]
        public void Uploading_a_missing_or_empty_file_throws(string content, string message)
        {
            Loop();
            var path = Path.Combine(_web.Folder, "upload.dat");
            if (content != null) File.WriteAllText(path, content);
            // Assert.Throws<Exception> requires exactly Exception, not a subclass, and the message
            // must match in full.
            Assert.Equal(message, Assert.Throws<Exception>(() => Done(GOFile.PostUpload<GOFileUploadResponse>(path, "root", CancellationToken.None))).Message);
        }

        [Theory]
        [InlineData(GOFile.SetFolderOption.PUBLIC, "public")]
        [InlineData(GOFile.SetFolderOption.PASSWORD, "password")]
        [InlineData(GOFile.SetFolderOption.DESCRIPTION, "description")]
        [InlineData(GOFile.SetFolderOption.EXPIRE, "expire")]
        [InlineData(GOFile.SetFolderOption.TAGS, "tags")]
        public void Folder_options_reach_the_file_host_under_their_names(GOFile.SetFolderOption option, string name)
        {
            Loop();
            Keep("gofile/root/.folder.json", "{\"id\":\"root\",\"childs\":[],\"contents\":{}}");
            Assert.True(Done(GOFile.SetFolderOptions("root", option, "value", CancellationToken.None)));
            // Each option has to appear in the folder's data under its lowercase field name.
            Assert.Equal("value", (string)Done(GOFile.GetFileAndDeserialize<JObject>("root", CancellationToken.None))["data"][name]);
        }

        [Fact]
        public void A_record_the_store_answers_with_an_empty_body_reads_as_default()
        {
            Loop();
            // A key the store has never seen comes back as null for a class type and as 0 for an
            // int.
            Assert.Null(Done(JSONBlob.GetAndDeserialize<PRIRETROJson>("missing", CancellationToken.None)));
            Assert.Equal(0, Done(JSONBlob.GetAndDeserialize<int>("missing", CancellationToken.None)));
        }

        [Fact]
        public void Bug_report_is_sent_with_its_summary_or_dropped_and_remote_config_is_fetched_at_start()
        {
            Keep("remote-config.json", "{\"main\":{\"motd\":\"Welcome back\"}}");
            using var game = GameRunner.Start("MainScene");
            // Start-up must fetch the remote config with its message and get a 200 from the ping
            // before the report form is used.
            Assert.True(Until(() => Log.Contains("appConfig fetched: {") && Log.Contains("Welcome back") && Log.Contains("projects/local/ping -> 200")), Log);
            game.Click("ReportBug");
            Assert.Contains("BugReportForm\n", game.Screen());
            game.Type("ReportText", "The door sticks");
            game.Click("SendReport");
            var manager = ProjectContext.Instance.Container.Resolve<USDiagnosticManager>();
            // Waits for the submission to finish before the reports folder is checked.
            Assert.True(Until(() => !manager.IsSubmitting()));
            var reports = Path.Combine(_web.Folder, "reports", "local");
            // Single also proves that exactly one report was written.
            var report = JObject.Parse(File.ReadAllText(Directory.GetFiles(reports).Single()));
            Assert.Equal("The door sticks", (string)report["Summary"]);
            Assert.Contains(report["Fields"], f => (string)f["Name"] == "Category" && (string)f["Value"] == "bug");

            game.Click("ReportBug");
            game.Type("ReportText", "never mind");
            game.Click("CancelReport");
            game.Wait(1f);
            // Cancelling clears the current report, and no second file appears in the reports
            // folder.
            Assert.Null(manager.CurrentUserReport);
            Assert.Single(Directory.GetFiles(reports));
        }
    }
}
