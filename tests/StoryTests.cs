/*
 * Plays the story through the running game: new-game reset, typing and advancing, history, choices
 * and their keys, skip, auto and undo, hiding the UI, the game mode, and a roam-mode save. NewGame
 * and Next wait 3 seconds per line so each line has finished typing, and ToChoices takes three
 * lines from the first line to the first choice. Views reduces the dump's views line to the
 * dialogue views, so assertions compare exactly which of those are open. Two tests set up their
 * case directly on InkBasedDialogueManager or a view component.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Architecture;
using Dialogue;
using Player;
using PRIRETRO;
using Questing;
using Xunit;
using static Tests.Play;
using Object = UnityEngine.Object;

namespace Tests
{
    public class StoryTests
    {
        // New game from the menu (the prologue saves: a fresh folder each run), first line typed out.
        static GameRunner NewGame()
        {
            var game = Start("MainMenu");
            game.Click("NewGame");
            game.Wait(3f);
            return game;
        }

        static void Next(GameRunner game, string how = "click")
        {
            // "click" uses the click area; any other value is sent as a key name, such as "Space".
            if (how == "click") game.Click("ClickPlace");
            else game.Key(how);
            game.Wait(3f);
        }

        static void ToChoices(GameRunner game)
        {
            for (var i = 0; i < 3; i++) Next(game);
        }


        /// <summary>
        /// Views takes the dump's second line, drops its 7-character "views: " prefix, and keeps
        /// only names in this array, in the order the dump lists them.
        /// </summary>
        static readonly string[] Dialogue = { "ClickPlace", "BottomChat", "ChoiceLayer", "HistoryWindow", "BottomButtons", "TopRightButtons" };

        // The dialogue views on show (others belong to other jobs).
        static string Views(GameRunner game) =>
            string.Join(", ", game.Screen().Split('\n')[1].Substring(7).Split(", ").Where(Dialogue.Contains));

        [Fact]
        public void New_game_resets_the_state_and_opens_the_story_at_its_first_line()
        {
            using var game = NewGame();
            Next(game);
            game.Click("Menu");
            game.Wait(2f);
            // Starting a new game from the in-game menu resets the state, so the views are back to
            // the plain dialogue set, with no choice layer or history.
            game.Click("NewGame");
            game.Wait(0.5f);
            Assert.Equal("ClickPlace, BottomChat, BottomButtons, TopRightButtons", Views(game));
            var screen = game.Screen();
            Assert.Contains("Speaker: Mira", screen);
            Assert.Contains("mode: VN", screen);
            // Mira was met in the first game; after the reset the meeting card plays again.
            Assert.Contains("MeetName: ?", screen);
            game.Wait(2f);
            Assert.Contains("Line: Good morning! You must be the new courier. I'm Mira.", game.Screen());
        }

        [Fact]
        public void A_click_finishes_a_typing_line_then_advances_and_history_lists_what_was_read()
        {
            using var game = NewGame();
            // The first click advances to the second line. 0.2 seconds later only "Tom r" has
            // typed, and the next click completes the line at once instead of advancing.
            game.Click("ClickPlace");
            game.Wait(0.2f);
            Assert.Contains("Line: Tom r", game.Screen());
            game.Click("ClickPlace");
            Assert.Contains("Line: Tom runs the forge across the street. You'll meet him soon.\n", game.Screen());
            // Space advances exactly as a click does.
            Next(game, "Space");
            Assert.Contains("Line: So this is the courier everyone talks about.\n  Speaker: Tom", game.Screen());
            game.Key("H");
            var screen = game.Screen();
            Assert.Contains("History [on]", screen);
            // The history shows each speaker in brackets, followed by that speaker's lines in
            // reading order.
            Assert.Contains("ChatItem: [Mira]\n  ChatItem: Good morning! You must be the new courier. I'm Mira.\n" +
                "  ChatItem: Tom runs the forge across the street. You'll meet him soon.\n  ChatItem: [Tom]\n" +
                "  ChatItem: So this is the courier everyone talks about.", screen);
            game.Click("History");
            game.Wait(0.5f);
            // Clicking History closes the window, but its button stays in the bar.
            Assert.DoesNotContain("HistoryWindow", game.Screen());
            Assert.Contains(", History,", game.Screen());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Choices_show_as_numbered_buttons_the_quest_one_only_while_its_task_shows_and_a_key_picks(bool taskShown)
        {
            using var game = NewGame();
            // The task's Started flag is set before the choices are reached. It decides whether
            // the third choice and its KEY_3 label appear.
            Get<QuestManager>().GetRuntimeTaskById("first_delivery").GetTaskFromChildren("find_bakery").Started = taskShown;
            ToChoices(game);
            var screen = game.Screen();
            Assert.Contains("Line: Where will you go first?", screen);
            Assert.Contains("Choice(Clone)#1 \"Walk to the town square\", Choice(Clone)#2 \"Help Mira at the bakery\"", screen);
            Assert.Contains("Key: [KEY_1]\n  Key: [KEY_2]", screen);
            Assert.Equal(taskShown, screen.Contains("Choice(Clone)#3 \"Hand Mira her parcel\""));
            Assert.Equal(taskShown, screen.Contains("[KEY_3]"));
            // Key 2 picks the second choice, and the choice layer closes.
            game.Key("2");
            game.Wait(2f);
            screen = game.Screen();
            Assert.Contains("Line: Thank you! Nobody ever offers to help.", screen);
            Assert.DoesNotContain("ChoiceLayer", screen);
        }

        [Fact]
        public void Skip_and_auto_are_mirrored_and_advance_by_themselves_and_undo_returns_to_the_pick()
        {
            using var game = NewGame();
            ToChoices(game);
            game.Key("2");
            // Ctrl turns skip on. Within a second skip has run to the end line.
            game.Key("Ctrl");
            Assert.Contains("Skip [on]", game.Screen());
            game.Wait(1f);
            Assert.Contains("Line: See you tomorrow, courier!", game.Screen());
            game.Click("Undo");
            var screen = game.Screen();
            // Undo returns to the question with its choices, and both skip and auto are off again.
            Assert.Contains("Line: Where will you go first?", screen);
            Assert.Contains("Choice(Clone)#2 \"Help Mira at the bakery\"", screen);
            Assert.Contains(", Skip, Auto,", screen);
            // A turns auto on. After the pick, auto advances on its own within 3.5 seconds.
            game.Key("A");
            Assert.Contains("Auto [on]", game.Screen());
            game.Click("Choice(Clone)#2");
            game.Wait(3.5f);
            Assert.Contains("Line: The sun sets", game.Screen());
            // The XP of the undone pick was taken back: 15 once is level 2, twice would be 3.
            Assert.Equal(2, Get<RelationsManager>().GetAllRelations().Single(r => r.Character.GetID() == "mira").Level);
            // Clicking Auto turns it off, leaving no mode marked [on].
            game.Click("Auto");
            Assert.Contains(", Skip, Auto,", game.Screen());
        }

        [Theory]
        [InlineData(typeof(SkipModeDmPassive))]
        [InlineData(typeof(AutoModeDmPassive))]
        public void The_bar_sets_up_when_the_dialogue_manager_lacks_skip_or_auto(Type missing)
        {
            using var game = Start("MainScene");
            var dm = (InkBasedDialogueManager)Get<IDialogueManager>();
            DmPassive kept = missing == typeof(SkipModeDmPassive) ? new AutoModeDmPassive(dm) : new SkipModeDmPassive(dm);
            kept.State.Value = true;
            // The DmPassives property's backing field is set by reflection to a set holding only
            // the kept passive, which is turned on. The bar's Initialize must then run without
            // throwing and show that mode on.
            typeof(InkBasedDialogueManager).GetField("<DmPassives>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dm, new DmPassiveSet(kept));
            Assert.Null(Record.Exception(Object.FindObjectOfType<VNBottomLineButtonsMenu>().Initialize));
            Assert.Contains((kept is AutoModeDmPassive ? "Auto" : "Skip") + " [on]", game.Screen());
        }

        [Fact]
        public void While_the_choice_view_is_open_a_click_does_not_advance()
        {
            using var game = NewGame();
            var choiceView = Object.FindObjectOfType<ChoiceScreenLayer>().GetComponent<ViewMono>();
            // Opening the choice view instantly makes the click below leave the first line in
            // place. After the view closes, the story moves on to the next line without another
            // click.
            choiceView.OpenInstantly();
            game.Click("ClickPlace");
            game.Wait(1f);
            Assert.Contains("Line: Good morning!", game.Screen());
            choiceView.CloseInstantly();
            game.Wait(2f);
            Assert.Contains("Line: Tom runs the forge", game.Screen());
        }

        // Each undo goes back one player action, whether it was a click or Space; the story state,
        // the speaker and a name override made since come back with it.
        [Theory]
        [InlineData("click")]
        [InlineData("Space")]
        public void Undo_steps_back_exactly_one_player_action(string how)
        {
            using var game = NewGame();
            ToChoices(game);
            // Choice 1 leads to the override scene. Two advances reach the line that shows the
            // overridden speaker name.
            game.Key("1");
            game.Wait(3f);
            Next(game, how);
            Next(game, how);
            Assert.Contains("Line: People here call me Old Kellan.\n  Speaker: Old Kellan", game.Screen());
            // Each undo steps back one line. The speaker name returns to "Stranger", showing that
            // the override was undone too.
            game.Click("Undo");
            Assert.Contains("Line: Hm. A new face.\n  Speaker: Stranger", game.Screen());
            game.Click("Undo");
            Assert.Contains("Line: A stranger in a grey coat watches you from the fountain.\n", game.Screen());
            // Advancing after the undos replays the same line, under the name it had before the
            // override.
            Next(game, how);
            Assert.Contains("Line: Hm. A new face.\n  Speaker: Stranger", game.Screen());
        }

        // U (or the UI button) hides every dialogue view; U again reopens those open before, no others.
        [Theory]
        [InlineData(true, "U")]
        [InlineData(false, "UI")]
        public void Hiding_the_ui_restores_only_what_was_open(bool atChoices, string hide)
        {
            using var game = NewGame();
            // At the choices, H also opens the history, so the reopened set must include
            // ChoiceLayer and HistoryWindow.
            if (atChoices)
            {
                ToChoices(game);
                game.Key("H");
                game.Wait(0.5f);
            }
            if (hide == "U") game.Key("U"); else game.Click("UI");
            Assert.Equal("", Views(game));
            // Hiding also removes the current line text from the dump.
            Assert.DoesNotContain("Line:", game.Screen());
            game.Key("U");
            Assert.Equal(atChoices
                ? "ClickPlace, BottomChat, ChoiceLayer, HistoryWindow, BottomButtons, TopRightButtons"
                : "ClickPlace, BottomChat, BottomButtons, TopRightButtons", Views(game));
        }

        [Fact]
        public void The_mode_is_VN_only_once_the_story_is_entered()
        {
            using var game = Start("MainMenu");
            var manager = Get<GameManager>();
            // The main menu is not in VN mode. After a new game it is, and VNROAM still answers
            // false.
            Assert.False(manager.IsCurrentMode("VN"));
            game.Click("NewGame");
            game.Wait(1f);
            Assert.True(manager.IsCurrentMode("VN"));
            Assert.False(manager.IsCurrentMode("VNROAM"));
        }

        [Fact]
        public void A_quick_save_made_in_roam_mode_loads_back_into_roam_mode()
        {
            using var game = NewGame();
            // The exit is fired without awaiting, and the wait lets the switch to roam mode finish
            // before F5 saves.
            Object.FindObjectOfType<MainSceneController>().ExitVNModeAsync();
            game.Wait(1f);
            game.Key("F5");
            game.Wait(1f);
            game.Key("F9");
            game.Wait(1f);
            // After F9 the game is back in roam mode, and TopRightButtons is the only dialogue
            // view open.
            Assert.Contains("mode: VNROAM", game.Screen());
            Assert.Equal("TopRightButtons", Views(game));
        }
    }
}
