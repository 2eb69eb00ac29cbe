/*
 * Drives the running game with keys, clicks, waits and console commands, then reads its text dump
 * of the screen to check the quests window, story choices that query quest state, the corner panel
 * and map, and on-screen notices. A few cases build MapManager or TaskState directly and need no
 * running game. Notices are checked by counting exact dump lines of the form "notice [place]:
 * title", so a count of one shows that a duplicate was dropped. Each running test starts through
 * Play.Start and so saves into a folder of its own.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Architecture.Result;
using Architecture.SceneManagement;
using Cysharp.Threading.Tasks;
using Notifications;
using Player;
using PRIRETRO;
using Questing;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class QuestMapNoticeTests
    {

        /// <summary>
        /// Counts non-overlapping matches of the text in the dump. Escaping makes the brackets in
        /// "notice [top]" match literally instead of forming a regex character class, so
        /// Count(screen, "notice [top]: Same\n") is 1 when exactly one such line is shown.
        /// </summary>
        static int Count(string screen, string text) => Regex.Matches(screen, Regex.Escape(text)).Count;

        [Fact]
        public void Quests_window_lists_quests_and_a_quest_update_gives_one_notice_per_title_that_opens_it()
        {
            using var game = Start("MainScene");
            // L toggles the quests window: pressed here to open it and again below to close it, so
            // the later check that QuestsWindow is gone reflects the closing, and its reappearance
            // can only come from the notice click.
            game.Key("L");
            game.Wait(0.5f);
            Assert.Contains("QuestList: First delivery [INCOMPLETE]\n      - Find the bakery [INCOMPLETE]", game.Screen());
            game.Key("L");
            game.Click("ClickPlace");
            // A save after one advance, followed by a load of it, makes the quest manager receive
            // its quests again. The test expects exactly one top notice per quest title from that
            // round trip.
            game.Key("F5");
            game.Wait(4f);
            game.Key("F9");
            game.Wait(0.5f);
            var screen = game.Screen();
            Assert.DoesNotContain("QuestsWindow", screen);
            // The trailing newline in the pattern matches only a line that ends right after the
            // title, so a notice with a description or a longer title is not counted.
            Assert.Equal(1, Count(screen, "notice [top]: First delivery\n"));
            Assert.Equal(1, Count(screen, "notice [top]: Town tour\n"));
            // Click returns whether an element with that name was clicked. Clicking the notice is
            // what reopens the quests window that was just checked to be absent.
            Assert.True(game.Click("Notification First delivery"));
            game.Wait(0.5f);
            Assert.Contains("QuestsWindow", game.Screen());
        }

        [Fact]
        public void Story_quest_functions_answer_from_the_quest_state_and_false_for_unknown_names()
        {
            using var game = Start("MainScene");
            void ToChecks()
            {
                // Re-entering MainScene with a StoryPayload that names "QuestChecks" starts the
                // story at that point. The transition is fired without awaiting, so the 2-second
                // wait gives the scene time to load and the choices time to render.
                Get<SceneSystem>().TransitionSceneAsync("MainScene", payload: new StoryPayload("QuestChecks")).Forget();
                game.Wait(2f);
            }
            ToChecks();
            var screen = game.Screen();
            Assert.Contains("Line: What about your tasks?", screen);
            // The choice texts show each story function answering from live quest state: the
            // bakery task is shown and incomplete, and the payment task is secret. The false
            // answer for unknown names is checked only by the absence of "Unknown" anywhere on
            // screen.
            Assert.Contains("#1 \"Bakery task shown\", Choice(Clone)#2 \"Payment task secret\", Choice(Clone)#3 \"Bakery task incomplete\", Choice(Clone)#4 \"Leave\",", screen);
            Assert.DoesNotContain("Unknown", screen);
            // The child task is changed on the runtime quest before the second pass, so the same
            // story point must now offer the completed choice and no text containing "incomplete".
            Get<QuestManager>().GetRuntimeTaskById("first_delivery").GetTaskFromChildren("find_bakery").State = TaskState.COMPLETED;
            ToChecks();
            screen = game.Screen();
            Assert.Contains("\"Bakery task completed\"", screen);
            Assert.DoesNotContain("incomplete", screen);
        }

        [Fact]
        public void Corner_panel_switches_windows_and_map_places_show_their_lock_hover_and_answer_clicks()
        {
            using var game = Start("MainScene");
            // Before the extender is opened, the Map button is not clickable, so Click returns
            // false.
            Assert.False(game.Click("Map"));
            game.Click("Extender");
            game.Wait(0.5f);
            // The opened extender lists its buttons in this order, with the extender itself last.
            Assert.Contains("ExtenderView, ButtonsContent,", game.Screen());
            Assert.Contains("Relations, Map, Quests, Extender", game.Screen());
            game.Click("Map");
            game.Wait(0.5f);
            // In a fresh game only Town Entry shows the open lock image. Square and Forge show the
            // locked one.
            Assert.Contains("PlaceTitle: Town Entry\n  PlaceLock (image): place_open\n  PlaceTitle: Square\n  PlaceLock (image): place_locked\n  PlaceTitle: Forge\n  PlaceLock (image): place_locked", game.Screen());

            // hover is a console command that returns empty output when it succeeds. After 0.6
            // seconds the hovered place is scaled to 1.1.
            Assert.Equal("", game.Execute("hover SQUARE"));
            game.Wait(0.6f);
            Assert.Contains("SQUARE (scale): 1.1\n", game.Screen());
            Assert.Equal("", game.Execute("hover TOWN_ENTRY"));
            game.Wait(0.6f);
            // Moving the hover to TOWN_ENTRY removes SQUARE's scale line, so only one place is
            // scaled at a time.
            Assert.DoesNotContain("SQUARE (scale)", game.Screen());
            Assert.Contains("TOWN_ENTRY (scale): 1.1\n", game.Screen());

            // The locked place and the open place give different feedback, told apart only by
            // "..." versus "!". The open place's text is the same message that CanTravelGlobal
            // returns in the theory below.
            game.Click("SQUARE");
            Assert.Contains("MapFeedback: In next update...", game.Screen());
            game.Click("TOWN_ENTRY");
            Assert.Contains("MapFeedback: In next update!", game.Screen());

            // Quests and then Relations each take the middle slot between BottomChat and
            // BottomButtons, replacing whichever window was there.
            game.Click("Quests");
            game.Wait(0.5f);
            Assert.Contains("BottomChat, QuestsWindow, BottomButtons", game.Screen());
            game.Click("Relations");
            game.Wait(0.5f);
            Assert.Contains("BottomChat, RelationsWindow, BottomButtons", game.Screen());
            // A second Relations click closes that window and Extender collapses the panel. The
            // exact views line, and the absence of any "Quests" text, show that neither the window
            // nor its button is left.
            game.Click("Relations");
            game.Click("Extender");
            game.Wait(0.5f);
            var screen = game.Screen();
            Assert.Contains("views: ClickPlace, BottomChat, BottomButtons, TopRightButtons\n", screen);
            Assert.DoesNotContain("Quests", screen);
        }

        [Fact]
        public void Notices_show_in_their_place_for_their_time_refresh_and_run_their_click()
        {
            using var game = Start("MainScene");
            game.Key("F5");
            // F5 saving puts its notice on the right side, apart from the top notices pushed
            // below.
            Assert.Contains("notice [rightSide]: Save", game.Screen());

            var clicked = false;
            // The flag records whether clicking the notice ran its onClicked callback.
            var notice = new Notification { Title = "Parcel", onClicked = () => clicked = true };
            Get<INotificationSystem>().PushNotification(notice);
            game.Wait(2.5f);
            // After 2.5 seconds the save notice is still on screen.
            Assert.Contains("notice [rightSide]: Save", game.Screen());
            notice.Title = "Parcel!";
            notice.Description = "at the bakery";
            // Updating the existing notice object redraws its view with the new title and
            // description joined by " - ".
            Get<INotificationSystem>().UpdateNotificationViewsByNotification(notice);
            Assert.Contains("notice [top]: Parcel! - at the bakery", game.Screen());
            Assert.True(game.Click("Notification Parcel"));
            Assert.True(clicked);
            game.Wait(1.5f);
            // Within 1.5 seconds of the click, no notice of any kind is left in the dump.
            Assert.DoesNotContain("notice", game.Screen());

            // makeItem on the notification view's "character-list" ListView is called directly to
            // check how a row is built: it needs a "title" label and a
            // NotificationListEntryController as its userData.
            var list = Object.FindObjectOfType<NotificationView>().GetComponent<UIDocument>().rootVisualElement.Q<ListView>("character-list");
            var row = list.makeItem();
            Assert.NotNull(row.Q<Label>("title"));
            Assert.IsType<NotificationListEntryController>(row.userData);
        }

        [Theory]
        [InlineData(null, "town_entry", true)]
        [InlineData(null, "NOWHERE", false)]
        [InlineData("square", "Square", true)]
        [InlineData("forge", "SQUARE", false)]
        public void Map_places_unlock_ignoring_case_and_travel_is_refused(string unlock, string place, bool open)
        {
            // Each row starts a new MapManager. Trace of the "square" row: unlocking "square" and
            // then "SQUARE" leaves the count at 2, the same as a single unlock, so names match
            // regardless of case and a repeat adds nothing. The null rows show that Town Entry is
            // unlocked from the start and that an unknown name reads as locked.
            var map = new MapManager();
            if (unlock != null)
            {
                map.UnlockPlaceByName(unlock);
                map.UnlockPlaceByName(unlock.ToUpperInvariant());
            }
            Assert.Equal(open, map.IsPlaceUnlocked(place));
            Assert.Equal(unlock == null ? 1 : 2, map.UnlockedPlaces.Count);
            // Travel is refused whatever is unlocked: CanTravelGlobal returns an ErrorResult with
            // this message.
            Assert.Equal("In next update!", Assert.IsType<ErrorResult>(map.CanTravelGlobal()).Message);
        }

        [Fact]
        public void Quest_notices_drop_a_duplicate_title_within_one_flush_only()
        {
            using var game = Start("MainScene");
            var quests = Get<QuestManager>();
            // Two quests share the title "Same". After four frames only one "Same" notice is
            // shown, so duplicates within one flush are merged.
            quests.SetAllRuntimeQuests(new List<TaskRuntime> { new() { Id = "a", Title = "Same" }, new() { Id = "b", Title = "Same" }, new() { Id = "c", Title = "Other" } });
            game.Frames(4);
            Assert.Equal(1, Count(game.Screen(), "notice [top]: Same\n"));
            Assert.Contains("notice [top]: Other", game.Screen());
            // A later update with the same title is a new flush and is not merged with the earlier
            // notice, so two "Same" lines are then on screen at once.
            quests.SetAllRuntimeQuests(new List<TaskRuntime> { new() { Id = "a", Title = "Same" } });
            game.Frames(4);
            Assert.Equal(2, Count(game.Screen(), "notice [top]: Same\n"));
        }

        [Theory]
        [InlineData("COMPLETED", "COMPLETED")]
        [InlineData(" failed", "FAILED")]
        [InlineData("LOST", null)]
        [InlineData(null, null)]
        public void Task_state_comes_from_its_name_ignoring_case_and_null_for_an_unknown_one(string name, string expected) =>
            Assert.Equal(expected, ((TaskState)name)?.Name);
    }
}
