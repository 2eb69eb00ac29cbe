/*
 * Tests the main menu through the game runner: music, version label, screens, social links and the
 * click sound; the update check; the Menu button during a quick load; and Versioner's version
 * comparison and record reading. The update tests write the version record as JSON under a
 * temporary folder that WebStandIn serves, and point WEB_STANDIN at it. The variable is
 * process-wide, so each test restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Player;
using PRIRETRO;
using UnityEngine;
using Xunit;
using Environment = System.Environment;

namespace Tests
{
    public class MainMenuTests
    {
        /// <summary>
        /// The record sits at jsonBlob/&lt;Web.PRIRETROJsonFileContentId&gt;.json under the served
        /// folder; a null json deletes it, and deleting a file that is not there is no error, so
        /// null also works on a fresh folder.
        /// </summary>
        static void WriteRecord(string folder, string json)
        {
            var file = Path.Combine(folder, "jsonBlob", Web.PRIRETROJsonFileContentId + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (json == null) File.Delete(file);
            else File.WriteAllText(file, json);
        }

        // Real time passes for the stand-in to answer: frames run until the version record has been read.
        static void WaitForRecord(GameRunner game, Func<int> reads, int count)
        {
            // Gives up after 300 waits of 0.05 seconds, 15 game seconds, so a missing read makes
            // the following asserts fail instead of hanging.
            for (int i = 0; i < 300 && reads() < count; i++) game.Wait(0.05f);
        }

        /// <summary>
        /// Single throws unless the screen has exactly one buttons line.
        /// </summary>
        static string Buttons(GameRunner game) => game.Screen().Split('\n').Single(l => l.StartsWith("buttons: "));

        [Fact]
        public void Menu_plays_its_music_shows_the_version_and_opens_screens_and_links_with_the_click_sound()
        {
            using var game = Play.Start("MainMenu");
            var urls = new List<string>();
            // Records each URL the game opens, so the last entry belongs to the last button
            // clicked.
            Application.urlOpened += urls.Add;
            game.Wait(0.5f);
            var screen = game.Screen();
            Assert.Contains("music: MainMenuTheme", screen);
            Assert.Contains("GameVersion: " + Application.version, screen);
            // Continue is not offered here; the quick-load test sees it after a save.
            Assert.DoesNotContain("Continue", Buttons(game));
            game.Click("Options");
            Assert.Contains("views: OptionsScreen\n", game.Screen());
            game.Click("CloseOptions");
            game.Click("Exit");
            Assert.Contains("views: ExitScreen\n", game.Screen());
            game.Click("ExitNo");
            Assert.Contains("views: \n", game.Screen());
            foreach (var (button, url) in new[] { ("ItchIO", Socials.ItchIOLink), ("SubscribeStar", Socials.SubscribeStarLink), ("Discord", Socials.DiscordLink), ("Patreon", Socials.PatreonLink) })
            {
                // Half a second passes between link clicks; the newline appended to the screen
                // lets the sound check match even when the sound line is last.
                game.Wait(0.5f);
                game.Click(button);
                Assert.Equal(url, urls.Last());
                Assert.Contains("sounds: CGM3_Select_Button_02_2\n", game.Screen() + "\n");
            }
            game.Click("Exit");
            game.Click("ExitYes");
            // ExitYes sets the runner's Quit flag.
            Assert.True(game.Quit);
        }

        [Fact]
        public void Update_check_reads_the_version_record_and_shows_the_popup_only_when_newer_or_says_offline()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            using var web = WebStandIn.Server.Start(0, folder);
            var before = Environment.GetEnvironmentVariable("WEB_STANDIN");
            Environment.SetEnvironmentVariable("WEB_STANDIN", web.Url);
            try
            {
                // 99.0 is newer than the app's version, so the popup offers an update and its
                // button opens the Patreon link.
                WriteRecord(folder, "{\"version\":\"99.0\",\"downloadLinks\":[]}");
                using var game = GameRunner.Start("MainMenu");
                var urls = new List<string>();
                Application.urlOpened += urls.Add;
                int reads = 0;
                // Each read of the record is expected to log one line starting with "Got ", so the
                // count tells each check when its own read has landed.
                Application.logMessageReceived += (text, _, _) => reads += text.StartsWith("Got ") ? 1 : 0;
                WaitForRecord(game, () => reads, 1);
                Assert.Contains("VersionTitle: Update available!", game.Screen());
                game.Click("VersionPopupButton");
                Assert.Equal(Socials.PatreonLink, urls.Single());

                WriteRecord(folder, "{\"version\":\"" + Application.version + "\",\"downloadLinks\":[]}");
                // C asks for a new check; the count must reach 2 for the record with the app's own
                // version to be read.
                game.Key("C");
                WaitForRecord(game, () => reads, 2);
                Assert.DoesNotContain("VersionPopupButton", Buttons(game));
                Assert.Contains("VersionTitle: Check the changelog!", game.Screen());

                // With NETWORK_REACHABLE set to 0 the title turns to the offline text.
                Environment.SetEnvironmentVariable("NETWORK_REACHABLE", "0");
                game.Key("C");
                game.Wait(0.5f);
                Assert.Contains("VersionTitle: Offline. Click to check for updates!", game.Screen());
            }
            finally
            {
                // Both variables are restored even when an assert fails, since later tests share
                // the process.
                Environment.SetEnvironmentVariable("WEB_STANDIN", before);
                Environment.SetEnvironmentVariable("NETWORK_REACHABLE", null);
            }
        }

        [Fact]
        public void Menu_button_turns_auto_off_and_returns_to_the_menu_unless_a_quick_load_is_running()
        {
            var saves = Directory.CreateTempSubdirectory().FullName;
            using var game = Play.Start("MainMenu", saves);
            game.Click("NewGame");
            game.Wait(2f);
            // A turns auto on and F5 quick-saves, which leaves exactly one save file for Single to
            // find.
            game.Key("A");
            game.Key("F5");
            game.Wait(0.5f);
            // Many saves make the quick load read its list over several frames.
            var save = Directory.GetFiles(saves, "*.json", SearchOption.AllDirectories).Single();
            // Sixty copies, each named with a number prefix, make 61 saves in the same folder.
            for (int i = 0; i < 60; i++) File.Copy(save, Path.Combine(Path.GetDirectoryName(save), i + Path.GetFileName(save)));
            Assert.Contains("Auto [on]", Buttons(game));
            // Menu clicked while the quick load is still running keeps MainScene but still turns
            // auto off.
            game.Click("QLoad");
            game.Click("Menu");
            Assert.Contains("scene: MainScene", game.Screen());
            Assert.DoesNotContain("Auto [on]", Buttons(game));
            game.Wait(1f);
            // Once the load has finished, Menu returns to MainMenu, where Continue now shows.
            game.Click("Menu");
            game.Wait(1f);
            Assert.Contains("scene: MainMenu", game.Screen());
            Assert.Contains("Continue", Buttons(game));
        }

        [Theory]
        [InlineData("1.3.0", false)]
        [InlineData("1.2.3", true)]
        [InlineData("1.2", true)]
        [InlineData("1.2.3-beta", null)]
        public void A_remote_version_counts_as_the_apps_or_lower_only_when_not_newer(string remote, bool? expected)
        {
            // Against 1.2.3: 1.3.0 is newer, so false; 1.2.3 is equal and 1.2 is lower, so true;
            // 1.2.3-beta gives null, which the bool? parameter expresses.
            Application.SetVersion("1.2.3");
            Assert.Equal(expected, Versioner.IsAppOrLowerVersion(remote));
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("[1,2]", false)]
        [InlineData("{\"version\":\"\",\"downloadLinks\":[]}", false)]
        [InlineData("{\"version\":\"soon\",\"downloadLinks\":[]}", false)]
        [InlineData("{\"version\":\"0.0.1\",\"downloadLinks\":[]}", true)]
        public void A_missing_or_unreadable_version_record_counts_as_not_up_to_date(string record, bool expected)
        {
            // No record, a JSON array, an empty version or "soon" all count as not up to date;
            // 0.0.1 is below 1.0, so only that case is true.
            var folder = Directory.CreateTempSubdirectory().FullName;
            WriteRecord(folder, record);
            using var web = WebStandIn.Server.Start(0, folder);
            var before = Environment.GetEnvironmentVariable("WEB_STANDIN");
            Environment.SetEnvironmentVariable("WEB_STANDIN", web.Url);
            try
            {
                // No game runner drives frames here, so the loop is reset and installed to give
                // the async check frames to run on.
                PlayerLoopHost.Reset();
                PlayerLoopHost.Install();
                Application.SetVersion("1.0");
                var check = Versioner.IsVersionUpToDateAsync(CancellationToken.None).GetAwaiter();
                // Up to 5000 frames 1 ms apart, about five seconds, run until the check completes;
                // GetResult then returns its value or rethrows its exception.
                for (int i = 0; i < 5000 && !check.IsCompleted; i++)
                {
                    PlayerLoopHost.RunFrame();
                    Thread.Sleep(1);
                }
                Assert.Equal(expected, check.GetResult());
            }
            finally
            {
                Environment.SetEnvironmentVariable("WEB_STANDIN", before);
                // Reset again so the next test starts with an empty loop.
                PlayerLoopHost.Reset();
            }
        }
    }
}
