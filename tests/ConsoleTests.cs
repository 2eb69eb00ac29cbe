using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Architecture;
using Dialogue;
using Notifications;
using Player;
using PRIRETRO;
using QFSW.QC;
using Unity.Services.RemoteConfig;
using UnityEngine;
using Xunit;
using Zenject;
using Object = UnityEngine.Object;

namespace Tests
{
    public class ConsoleTests : IDisposable
    {
        /// <summary>
        /// Text of each console log from Start on; the asserts match whole messages with Contains,
        /// so a message must equal the expected text exactly.
        /// </summary>
        readonly List<string> logs = new List<string>();

        // Env is process-wide: each test leaves a release run behind it.
        public void Dispose()
        {
            Env.Developer = DeveloperMode.OFF;
            Env.CheatMode = false;
            ConsoleCommands.tempDebugFlag = false;
            System.Environment.SetEnvironmentVariable("WEB_STANDIN", null);
        }

        /// <summary>
        /// Mode and cheat flag are set before Play.Start so the scene starts in them; the console
        /// is looked up afterwards, so its handler only records messages logged from then on.
        /// </summary>
        GameRunner Start(string scene, DeveloperMode mode = DeveloperMode.OFF, bool cheat = false)
        {
            Env.Developer = mode;
            Env.CheatMode = cheat;
            var game = Play.Start(scene);
            Object.FindObjectOfType<QuantumConsole>().OnLog += l => logs.Add(l.Text);
            return game;
        }

        /// <summary>
        /// Looks the console up each time it is read, so it reports on whatever scene is loaded at
        /// that moment.
        /// </summary>
        static bool Open => Object.FindObjectOfType<QuantumConsole>().IsActive;

        // Keys as the player types them; "wait" lets a second pass (longer than clickdelay).
        static void Keys(GameRunner game, string keys)
        {
            // Every press must get an empty reply, so a refused key fails the test right there;
            // "F2 wait F2" presses F2, runs one second of frames, then presses F2 again.
            foreach (var k in keys.Split(' '))
                if (k == "wait") game.Wait(1f);
                else Assert.Equal("", game.Execute("key " + k));
        }

        /// <summary>
        /// An empty reply means the console took the command; when the console is closed the runner
        /// answers with an error instead, as the first test checks.
        /// </summary>
        static void Type(GameRunner game, string command) => Assert.Equal("", game.Execute("console " + command));

        /// <summary>
        /// Follows the whole path: console closed, cheat sequence opens it, a developer command is
        /// refused until SwitchToDeveloperCommand, then the knot jump shows its line and F2 closes
        /// the console.
        /// </summary>
        [Fact]
        public void Release_run_F2_three_times_then_QWE_opens_the_console_and_typed_commands_run()
        {
            using var game = Start("MainMenu");
            // Typing needs an open console, so the runner refuses the command before the cheat
            // sequence is entered.
            Assert.StartsWith("error: the console is not open", game.Execute("console SwitchToDeveloperCommand"));
            Keys(game, "F2 F2 F2 Q W E");
            Assert.True(Env.CheatMode);
            Assert.Contains("Cheat mode activated!", logs);
            Assert.Contains("console: open", game.Screen());
            Type(game, "ToStoryKnot Evening");
            Assert.Contains("Developer mode required for this command!", logs);
            Type(game, "SwitchToDeveloperCommand");
            Assert.Equal(DeveloperMode.DEV_CONSOLE, Env.Developer);
            Type(game, "ToStoryKnot Evening");
            // Three seconds give the jump to the knot time to show its first line.
            game.Wait(3);
            Assert.Contains("Line: The sun sets behind the bell tower.", game.Screen());
            Keys(game, "F2");
            Assert.False(Open);
        }

        [Theory]
        [InlineData("F2 F2 wait F2 Q W E", false)]            // a late F2 restarts the count
        [InlineData("F2 F2 F2 Q W wait F2 F2 F2 E", false)]   // a pause resets Q, W and E
        [InlineData("Q W E F2 F2 F2", false)]                 // Q, W and E count only after the third F2
        [InlineData("F2 F2 F2 F2 F2 E W Q", true)]            // presses inside the delay keep the sequence
        public void Cheat_sequence_timing(string keys, bool on)
        {
            using var game = Start("MainMenu");
            Keys(game, keys);
            // The console opens exactly when cheat mode comes on, so both asserts expect the same
            // value.
            Assert.Equal(on, Env.CheatMode);
            Assert.Equal(on, Open);
        }

        [Fact]
        public void The_special_button_clicked_ten_times_turns_cheat_mode_on()
        {
            using var game = Start("MainMenu");
            // Nine clicks leave cheat mode off; only the tenth turns it on and opens the console.
            for (int i = 0; i < 9; i++) Assert.Equal("", game.Execute("click ConsoleButton"));
            Assert.False(Env.CheatMode);
            game.Execute("click ConsoleButton");
            Assert.True(Env.CheatMode);
            Assert.Contains("Cheat mode activated!", logs);
            Assert.True(Open);
        }

        [Theory]
        [InlineData(DeveloperMode.PUBLIC, false, true)]
        [InlineData(DeveloperMode.OFF, true, true)]
        [InlineData(DeveloperMode.OFF, false, false)]
        public void F2_toggles_the_console_with_developer_mode_or_cheat_mode(DeveloperMode mode, bool cheat, bool toggles)
        {
            using var game = Start("MainMenu", mode, cheat);
            Keys(game, "F2");
            // With neither a developer mode nor cheat mode, F2 does nothing; otherwise the first
            // press opens the console and the second closes it, so it is closed at the end either
            // way.
            Assert.Equal(toggles, Open);
            Keys(game, "F2");
            Assert.False(Open);
        }

        [Theory]
        [InlineData(DeveloperMode.PUBLIC, LogType.Error, true)]
        [InlineData(DeveloperMode.PUBLIC, LogType.Warning, false)]
        [InlineData(DeveloperMode.OFF, LogType.Error, false)]
        public void Chosen_log_types_open_the_console_outside_release_runs(DeveloperMode mode, LogType type, bool opens)
        {
            using var game = Start("MainMenu", mode);
            if (type == LogType.Error) Debug.LogError("something broke");
            else Debug.LogWarning("something odd");
            // A few frames pass so the console can react to the log before Open is read.
            game.Frames(3);
            Assert.Equal(opens, Open);
        }

        [Theory]
        [InlineData("SwitchToDeveloperCommand", DeveloperMode.DEV_CONSOLE, "Developer is turned on")]
        [InlineData("SwitchToDeveloperCommand false", DeveloperMode.OFF, "Developer is turned off")]
        [InlineData("SwitchDeveloperMode INTERNAL", DeveloperMode.INTERNAL, "Developer is turned on")]
        public void Mode_commands_set_developer_mode(string command, DeveloperMode mode, string said)
        {
            // PUBLIC mode lets F2 open the console without the cheat sequence.
            using var game = Start("MainMenu", DeveloperMode.PUBLIC);
            Keys(game, "F2");
            Type(game, command);
            Assert.Equal(mode, Env.Developer);
            Assert.Contains(said, logs);
        }

        [Theory]
        [InlineData("ToTestStroy")]
        [InlineData("ToStoryKnot Evening")]
        [InlineData("ResetInkStory")]
        [InlineData("TempDebugFlag")]
        [InlineData("TextWriterSpeed 5")]
        public void Developer_only_commands_refuse_in_a_release_run(string command)
        {
            // Cheat mode opens the console but leaves developer mode OFF, so each command is
            // refused; the unchanged scene and the false flag show that none of them took effect.
            using var game = Start("MainMenu", cheat: true);
            Keys(game, "F2");
            Type(game, command);
            game.Wait(1);
            Assert.Contains("Developer mode required for this command!", logs);
            Assert.Contains("Error: Not developer exception", logs);
            Assert.Contains("scene: MainMenu", game.Screen());
            Assert.False(ConsoleCommands.tempDebugFlag);
        }

        [Theory]
        [InlineData("TextWriterSpeed 0", "Can't be < or = than 0")]
        [InlineData("ToStoryKnot nope", "Object is null Did not find ink knot")]
        public void A_bad_speed_or_an_unknown_knot_is_reported(string command, string said)
        {
            // PUBLIC mode passes the developer check, so these messages come from the commands'
            // own argument checks.
            using var game = Start("MainMenu", DeveloperMode.PUBLIC);
            Keys(game, "F2");
            Type(game, command);
            game.Wait(1);
            Assert.Contains(said, logs);
            Assert.Contains("scene: MainMenu", game.Screen());
        }

        [Fact]
        public void Developer_commands_set_typing_speed_flip_the_flag_and_reset_the_story()
        {
            using var game = Start("MainScene", DeveloperMode.PUBLIC);
            Keys(game, "F2");
            Type(game, "TextWriterSpeed 500");
            Keys(game, "Space");
            game.Wait(1);
            // One second after Space only the first two letters of the line are on screen, which
            // shows the speed set above took hold.
            Assert.Contains("Line: Th\n", game.Screen());
            Type(game, "TempDebugFlag");
            Assert.True(ConsoleCommands.tempDebugFlag);
            // InkManager is resolved from the scene container so the story's path can be compared
            // before and after the reset.
            var story = Object.FindObjectOfType<SceneContext>().Container.Resolve<InkManager>().currentStory;
            Assert.StartsWith("TestStart", story.state.currentPathString);
            Type(game, "ResetInkStory");
            // After the reset the path may be null, hence the empty-string fallback.
            Assert.DoesNotContain("TestStart", story.state.currentPathString ?? "");
        }

        [Fact]
        public void Internal_mode_from_the_console_gives_snapshot_keys_and_the_dev_story_button()
        {
            using var game = Start("MainScene", cheat: true);
            // With cheat mode alone the story starts at the testing knot.
            Keys(game, "wait Space wait");
            Assert.Contains("Line: This is the testing knot.", game.Screen());
            Keys(game, "F2");
            Type(game, "SwitchDeveloperMode INTERNAL");
            // F2 closes the console so O and P reach the game; after O, Space, a pause, P, Space
            // and a pause, the screen shows Mira's experience line.
            Keys(game, "F2 O Space wait P Space wait");
            Assert.Contains("Line: Some experience for Mira.", game.Screen());
            Assert.Equal("", game.Execute("click Menu"));
            game.Wait(3);
            // The dev story button goes back to MainScene at the testing knot.
            Assert.Equal("", game.Execute("click DevStory"));
            game.Wait(3);
            Assert.Contains("scene: MainScene", game.Screen());
            Assert.Contains("Line: This is the testing knot.", game.Screen());
        }

        [Fact]
        public void N_and_B_push_a_test_notice_then_step_it()
        {
            using var game = Start("MainScene", DeveloperMode.PUBLIC);
            Keys(game, "N wait");
            // Single also asserts that exactly one notice view exists after the first N.
            var view = Object.FindObjectsOfType<NotificationBaseView>().Single().ViewMono;
            Assert.Contains("notice [top]: Controlled note: ", game.Screen());
            Keys(game, "N");
            // A second N starts closing the notice; each B then steps it, Closing to Closed and
            // Closed to Opened.
            Assert.Equal(ViewState.Closing, view.CurrentState);
            Keys(game, "B");
            Assert.Equal(ViewState.Closed, view.CurrentState);
            Keys(game, "B");
            Assert.Equal(ViewState.Opened, view.CurrentState);
        }

        [Theory]
        [InlineData(DeveloperMode.PUBLIC, "prod", false)]
        [InlineData(DeveloperMode.INTERNAL, "dev", true)]
        public void Internal_mode_picks_the_development_config_and_prints_the_story_trace(DeveloperMode mode, string config, bool prints)
        {
            // Each environment's file gives "main" its own value, so the value read back tells
            // which environment the mode picked.
            var folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(folder, "remote-config"));
            File.WriteAllText(Path.Combine(folder, "remote-config", "YOUR_PRODUCTION_ENVIRONMENT_ID.json"), "{\"main\":\"prod\"}");
            File.WriteAllText(Path.Combine(folder, "remote-config", "YOUR_DEVELOPMENT_ENVIRONMENT_ID.json"), "{\"main\":\"dev\"}");
            using var web = WebStandIn.Server.Start(0, folder);
            System.Environment.SetEnvironmentVariable("WEB_STANDIN", web.Url);
            // Set before the project starts, as a start-up assignment would: USManager reads it once.
            using var game = Start("MainMenu", mode);
            // Polls in steps of a tenth of a second for up to 20 seconds of real time, until a log
            // starting with RemoteConfigService appears.
            var end = DateTime.Now.AddSeconds(20);
            while (!logs.Any(l => l.StartsWith("RemoteConfigService")) && DateTime.Now < end) game.Wait(0.1f);
            Assert.Equal(config, (string)RemoteConfigService.Instance.appConfig.config["main"]);
            Assert.Equal("", game.Execute("click NewGame"));
            game.Wait(2);
            Assert.Contains("Line: Good morning!", game.Screen());
            // Only the INTERNAL case expects the [VN] trace line for the first story line.
            Assert.Equal(prints, logs.Any(l => l.StartsWith("[VN] Prologue: Mira: Good morning!")));
        }
    }
}
