/*
 * Exercises saving and loading end to end: which keys, buttons and story points write which save
 * type, whether a load brings back exactly what was saved, the save menu's tabs and sort order,
 * the global blocker around quick save and load, and how save handlers merge saved JSON into stock
 * data. Files counts saves per type by the "-TYPE.json" ending of file names in the Saves folder.
 * State joins chosen dump lines with relation, quest, name override, dialogue and Ink state into
 * one string, so equal State strings before and after a load mean nothing was lost and nothing
 * later survived. Tests that reopen the game pass the same folder to Start so each run sees the
 * earlier saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Architecture;
using Background;
using CharacterManagement;
using Dialogue;
using Newtonsoft.Json.Linq;
using Player;
using PRIRETRO;
using Questing;
using Serialization;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class SaveLoadTests
    {
        static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
        /// <summary>
        /// Evaluated on each use, so it follows whichever data folder the current run saves into.
        /// </summary>
        static string Saves => Path.Combine(Application.persistentDataPath, "Saves");
        /// <summary>
        /// A missing Saves folder yields an empty array instead of throwing, so "no saves yet"
        /// checks work. For example, "*-QUICK.json" matches "name-QUICK.json".
        /// </summary>
        static string[] Files(string type) => Directory.Exists(Saves) ? Directory.GetFiles(Saves, "*-" + type + ".json") : Array.Empty<string>();

        static void Next(GameRunner game, int lines = 1)
        {
            for (int i = 0; i < lines; i++)
            {
                game.Click("ClickPlace");
                game.Wait(2f);
            }
        }

        // What the player sees of the story and what each manager holds.
        static string State(GameRunner game)
        {
            // Dump lines are kept by prefix. "Line:" and "Speaker:" carry their two-space indent,
            // so only those indented entries match.
            var keep = new[] { "scene:", "  Line:", "  Speaker:", "background", "music", "sounds", "mode" };
            var dm = Get<IDialogueManager>();
            // Each quest is listed before its child tasks, with id, state, started and secret. The
            // final line holds the last visited story point, the last and current speaker ids, and
            // the Ink story state JSON, so a load must restore the exact story position to compare
            // equal.
            return string.Join("\n", game.Screen().Split('\n').Where(l => keep.Any(l.StartsWith))
                .Concat(Get<RelationsManager>().GetAllRelations().Select(r => $"{r.Character.GetID()} L{r.Level} {r.currentLevelXp}xp met:{r.Meet}"))
                .Concat(Get<QuestManager>().runtimeQuests.Values.SelectMany(q => q.ChildTasks.Prepend(q)).Select(t => $"{t.Id} {t.State} {t.Started} {t.Secret}"))
                .Concat(Get<ICharacterManager>().CharacterNameOverrides.Select(o => o._character.GetID() + "=" + o.newName))
                .Append($"{dm.GetLastVisitedStoryPoint()} {dm.LastSpeaker?.GetID()}>{dm.CurrentSpeaker?.GetID()} {Get<InkManager>().GetCurrentStoryStateJson()}"));
        }

        [Fact]
        public void F5_QSave_the_save_menu_and_the_story_write_quick_manual_and_scripted_saves()
        {
            using var game = Start("MainMenu");
            game.Click("NewGame");
            game.Wait(2f);
            game.Key("F5");
            // A single F5 shows both stages of the save as right-side notices.
            Assert.Contains("notice [rightSide]: Saving...\nnotice [rightSide]: Saved!", game.Screen());
            game.Click("QSave");
            // The button makes a second quick save next to the F5 one, giving two separate files.
            Assert.Equal(2, Files("QUICK").Length);
            var savables = JObject.Parse(File.ReadAllText(Files("QUICK")[0]))["savables"];
            // The quick save's "savables" object is expected to have seven entries.
            Assert.Equal(7, savables.Children().Count());

            game.Click("Save");
            game.Wait(1f);
            // The save menu opens with an empty "Click to save" slot at the top.
            Assert.Contains("SaveLoadTitle: Save\n  SlotTitle: Click to save", game.Screen());
            game.Click("Slot(Clone)");
            game.Click("Slot(Clone)");
            // Clicking the slot twice still leaves one manual file, and it is then listed with a
            // "MANUAL" title.
            Assert.Single(Files("MANUAL"));
            Assert.Contains("SlotTitle: MANUAL ", game.Screen());
            game.Click("Save");
            game.Click("Slot(Clone)#1");
            Assert.Equal(2, Files("MANUAL").Length);

            string opened = null;
            Application.urlOpened += url => opened = url;
            game.Click("SaveFolder");
            Assert.Equal("file://" + Saves, opened);
            game.Click("CloseSaveLoad");

            // No scripted save exists until the story writes one. After three lines there is
            // exactly one, and its chat savable holds the line that was shown when it was written,
            // not the question now on screen.
            Assert.Empty(Files("SCRIPTED"));
            Next(game, 3);
            Assert.Contains("Line: Where will you go first?", game.Screen());
            var chat = JObject.Parse(File.ReadAllText(Files("SCRIPTED").Single()))["savables"]["ChatPlaceSaveMono"];
            Assert.Equal("So this is the courier everyone talks about.", (string)chat["chatDialogueLine"]);

            // GetTempFileName creates a file, so pointing the data path at it leaves no folder to
            // save into. The next F5 must report failure instead of crashing.
            var blocked = Path.GetTempFileName();
            System.Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", blocked);
            game.Wait(3f);
            game.Key("F5");
            Assert.Contains("notice [rightSide]: Save failed!", game.Screen());
        }

        [Fact]
        public void Quick_save_and_load_hold_the_global_blocker_while_they_run_and_free_it_when_they_fail()
        {
            using var game = Start("MainScene");
            var saving = Get<SavingManager>();
            bool? blockedWhileSaving = null;
            // The PreSave handler records whether the blocker was held at the moment the save
            // began.
            saving.PreSave += _ => blockedWhileSaving = GlobalActionBlocker.InProgress;
            game.Click("QSave");
            Assert.True(blockedWhileSaving);
            // A handler that throws during state restore makes the quick load fail. It is removed
            // right after, so it does not affect later steps in this run.
            Action<SaveSlotRuntimeData> fail = _ => throw new IOException("disk failed");
            saving.PostStateRestore += fail;
            game.Click("QLoad");
            game.Wait(1f);
            saving.PostStateRestore -= fail;
            // Even after the failed load, the blocker must be free and the bottom button menu must
            // not be left running.
            Assert.False(GlobalActionBlocker.InProgress);
            Assert.False(Find<VNBottomLineButtonsMenu>().IsRunning);
        }

        [Fact]
        public void A_save_comes_back_from_f9_continue_and_the_load_menu_without_later_state()
        {
            // One folder is shared by all three runs, so the second and third runs load what the
            // first one saved.
            var folder = Directory.CreateTempSubdirectory().FullName;
            string saved;
            using (var game = Start("MainMenu", folder))
            {
                game.Click("Load");
                game.Wait(0.5f);
                // The load menu is checked before any save exists, so it shows its empty message.
                Assert.Contains("There is no saves to load", game.Screen());
                game.Click("CloseSaveLoad");
                game.Click("NewGame");
                game.Wait(2f);
                Next(game);
                // Background, looping sound, quest state, name override and relation XP are all
                // changed before the save, so each savable has something to restore.
                Get<BackgroundManager>().ChangeBackground(new ChangeBackgroundArgs { BgId = "town_square" });
                Get<AudioManager>().PlaySFXAsync("CardBlow", true);
                Get<QuestManager>().runtimeQuests["first_delivery"].GetTaskFromChildren("find_bakery").State = TaskState.COMPLETED;
                var characters = Get<ICharacterManager>();
                characters.AddNameOverride(characters.GetCharacterDefinedInGameByIdOrNameOrAlias("kellan"), "Old Kellan");
                Get<RelationsManager>().AddXp("mira", 15);
                game.Wait(2f);
                game.Key("F5");
                saved = State(game);
                Assert.Contains("background [bot]: town_square\nmusic: MainMenuTheme\nsounds: CardBlow (loop)", saved);
                // +15 from level 1 gives level 2 with 5 XP.
                Assert.Contains("mira L2 5xp met:True", saved);

                // Changes made after the save: one more line, cleared overrides, and meeting the
                // second character. F9 must undo all of them for the State strings to match.
                Next(game);
                characters.SetAllNameOverrides(new List<NameOverride>());
                Assert.Contains("tom L1", State(game));
                game.Key("F9");
                game.Wait(2f);
                Assert.Equal(saved, State(game));
                Assert.Contains("notice [rightSide]: Loaded!", game.Screen());
            }
            using (var game = Start("MainMenu", folder))
            {
                game.Click("Continue");
                game.Wait(2f);
                Assert.Equal(saved, State(game));
                // +20 on level 2 with 5 XP reaches level 3 with 5 left. The quick load must then
                // bring back level 2.
                Get<RelationsManager>().AddXp("mira", 20);
                Assert.Contains("mira L3 5xp", State(game));
                game.Click("QLoad");
                game.Wait(2f);
                Assert.Equal(saved, State(game));
            }
            using (var game = Start("MainMenu", folder))
            {
                game.Click("Load");
                game.Wait(1f);
                var screen = game.Screen();
                // The load menu lists its type tabs in this order, followed by the slots, and the
                // saved quick slot is shown with its type.
                Assert.Contains("ALL, MANUAL, AUTO, SCRIPTED, QUICK, Slot(Clone), ", screen);
                Assert.Contains("SlotType: QUICK\n  SlotTitle: QUICK ", screen);
                game.Click("Slot(Clone)");
                game.Wait(2f);
                Assert.Contains("notice [rightSide]: Loaded!", game.Screen());
                Assert.Equal(saved, State(game));
            }
        }

        [Theory]
        [InlineData("ALL", "MANUAL AUTO SCRIPTED QUICK")]
        [InlineData("MANUAL", "MANUAL")]
        [InlineData("AUTO", "AUTO")]
        [InlineData("SCRIPTED", "SCRIPTED")]
        [InlineData("QUICK", "QUICK")]
        [InlineData("Newest", "MANUAL")]
        public void Tab_titles_name_the_save_types_they_list(string tab, string types)
        {
            using var game = Start("MainMenu");
            // A tab title maps to the save types it lists. "ALL" gives all four, and an unknown
            // title such as "Newest" falls back to MANUAL.
            Assert.Equal(types, string.Join(" ", Find<SaveLoadUIMono>().GroupTypeTabTitleStringToSaveType(tab)));
        }

        [Fact]
        public void Slots_list_newest_first_or_oldest_first_with_the_empty_slot_always_first()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            // Three manual save files are written by hand with ages of 3 minutes, 5 hours and 2
            // days. Each file holds only the fields the slot list reads and an empty savables
            // object.
            Directory.CreateDirectory(Path.Combine(folder, "Saves"));
            foreach (var (name, age) in new[] { ("mid", TimeSpan.FromHours(5)), ("old", TimeSpan.FromDays(2)), ("new", TimeSpan.FromMinutes(3)) })
                File.WriteAllText(Path.Combine(folder, "Saves", name + "-MANUAL.json"), new JObject
                {
                    ["slotName"] = name, ["saveType"] = "MANUAL", ["dateTimeUtc"] = DateTime.UtcNow - age, ["appVersion"] = "0", ["savables"] = new JObject()
                }.ToString());
            using var game = Start("MainScene", folder);
            // Pairs each slot's title with its age, in screen order, by taking the text after ": "
            // on SlotTitle and SlotAge lines.
            string Titles() => string.Join(" ", game.Screen().Split('\n').Where(l => l.Contains("SlotTitle") || l.Contains("SlotAge")).Select(l => l.Split(": ")[1]));
            game.Click("Save");
            game.Wait(1f);
            // Newest first is the default. Ages show as 3m, 5h and 2d, and the empty save slot
            // stays first in both orders.
            Assert.Equal("Click to save new 3m mid 5h old 2d", Titles());
            game.Click("SortOldest");
            Assert.Equal("Click to save old 2d mid 5h new 3m", Titles());
        }

        [Fact]
        public void Saves_before_the_first_line_on_a_narrator_line_and_at_a_dead_end_load_and_a_dead_end_goes_on_at_its_recap()
        {
            using var game = Start("MainScene");
            // This save is made before the first line has appeared.
            game.Key("F5");
            game.Wait(1f);
            // Jumping to "Evening" and advancing one line lands on a narrator line with no
            // speaker, which is saved next. Two more lines reach the dead end, which is saved
            // third.
            Get<IDialogueManager>().MoveToPointInStory("Evening");
            Next(game);
            Assert.Contains("Line: The sun sets behind the bell tower.", game.Screen());
            game.Key("F5");
            Next(game, 2);
            Assert.Contains("Line: See you tomorrow, courier!", game.Screen());
            game.Key("F5");
            Assert.Equal(3, Files("QUICK").Length);
            // F9 is expected to bring back the dead-end save, the last one made. One click then
            // continues at the recap line instead of stopping.
            game.Key("F9");
            game.Wait(2f);
            Next(game);
            Assert.Contains("Line: Good to see you again, courier. Yesterday ended at sunset.", game.Screen());
        }

        [Fact]
        public void Restored_savables_overlay_stock_and_drop_what_no_longer_exists()
        {
            using var game = Start("MainScene");
            // The saved quest "lost_quest" and child "lost_task" have no stock counterpart and are
            // dropped. "town_tour", which is missing from the JSON, keeps its stock entry.
            Find<QuestsSaveHandlerMono>().RestoreFromJToken(JToken.Parse(
                "{tasks:[{taskId:'lost_quest'},{taskId:'first_delivery',taskState:1,childTasks:[{taskId:'pay_courier',taskState:2,secret:false,started:true},{taskId:'lost_task'}]}]}"));
            var quests = Get<QuestManager>().runtimeQuests;
            Assert.Equal(new[] { "first_delivery", "town_tour" }, quests.Keys.OrderBy(k => k));
            var quest = quests["first_delivery"];
            var paid = quest.GetTaskFromChildren("pay_courier");
            // taskState 1 comes back as COMPLETED and 2 as FAILED, and the saved secret and
            // started flags overwrite the stock ones.
            Assert.Equal((TaskState.COMPLETED, TaskState.FAILED, false, true), (quest.State, paid.State, paid.Secret, paid.Started));
            // find_bakery is not in the JSON, so it keeps its stock Started value.
            Assert.True(quest.GetTaskFromChildren("find_bakery").Started);

            Find<NameOverrideSaveHandlerMono>().RestoreFromJToken(JToken.Parse(
                "{characterNameOverrides:[{characterId:'ghost',nameOverride:'Nobody'},{characterId:'kellan',nameOverride:'Old Kellan'}]}"));
            // The override for the unknown "ghost" id is dropped, and only the known character's
            // override remains.
            Assert.Equal("kellan=Old Kellan", string.Join(",", Get<ICharacterManager>().CharacterNameOverrides.Select(o => o._character.GetID() + "=" + o.newName)));

            var background = Find<BackgroundPlaceSaveMono>();
            // The state is reset first, so the restore applies to a clean background place. JSON
            // holding only backgroundLoop leaves no background and sets DefaultLoop to false.
            background.ResetState();
            background.RestoreFromJToken(JToken.Parse("{backgroundLoop:false}"));
            game.Frames(1);
            Assert.Contains("background [bot]: none", game.Screen());
            Assert.False(Get<BackgroundManager>().DefaultLoop);
        }
    }
}
