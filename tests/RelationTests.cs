/*
 * Checks relations through play and through direct calls: the meeting card and its reveal, the
 * relations window and its details, name overrides with save and load, the end screen, and
 * RelationsManager lookups. The play tests step through the prologue with fixed waits, so NewGame,
 * Next and ToFirstChoice depend on the story's line order and on each line finishing within the
 * wait. The XP theories build a three-entry RelationLevelStock in memory and trace
 * RuntimeRelationData.AddXp and GetTotalXp against it with no game running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CharacterManagement;
using Commands;
using Player;
using PRIRETRO;
using UnityEngine;
using Xunit;
using static Tests.Play;
using Object = UnityEngine.Object;

namespace Tests
{
    public class RelationTests
    {
        // A new game from the menu, saving into a fresh folder (the prologue saves).
        static GameRunner NewGame()
        {
            var game = Start("MainMenu");
            game.Click("NewGame");
            return game;
        }

        static void Next(GameRunner game, int lines = 1)
        {
            for (var i = 0; i < lines; i++)
            {
                // One click on the click area moves the story on by one line.
                game.Click("ClickPlace");
                game.Wait(3f); // the line types out
            }
        }

        // Mira and Tom are met on the way to the first choice; their cards are closed with Escape.
        static void ToFirstChoice(GameRunner game)
        {
            // The first wait lets the first meeting card come up before Escape closes it. Two more
            // lines bring the second card, and one more line reaches the choice.
            game.Wait(3f);
            game.Key("Escape");
            Next(game, 2);
            game.Key("Escape");
            Next(game);
        }


        [Fact]
        public void Meeting_card_reveals_the_character_and_xp_levels_it_up_in_the_relations_window()
        {
            using var game = NewGame();
            game.Wait(1f);
            // While the card is still locked, its panel is turned (non-zero rotation) and its name
            // reads "?". After the further 1.5 seconds it has turned back to zero and shows the
            // name.
            var card = Object.FindObjectOfType<CardItemMeetingMono>().panel.transform;
            Assert.Contains("MeetLock (image): card_lock\n  MeetName: ?", game.Screen());
            Assert.NotEqual(Vector3.zero, card.localEulerAngles);
            game.Wait(1.5f);
            Assert.Contains("MeetName: Mira", game.Screen());
            Assert.Equal(Vector3.zero, card.localEulerAngles);
            game.Click("Details");
            Assert.Contains("DetailsName: Mira", game.Screen());
            game.Wait(1.5f); // the portrait sways while the details are open, and rests once closed
            game.Click("CloseDetails");
            game.Wait(0.5f);
            // The portrait is found by object name among all UI Images. After the details close,
            // its rotation is zero and its scale is one.
            var portrait = Array.Find(Object.FindObjectsOfType<UnityEngine.UI.Image>(), i => i.name == "DetailsPortrait").transform;
            Assert.Equal((Vector3.zero, Vector3.one), (portrait.localEulerAngles, portrait.localScale));
            game.Click("CloseMeeting");
            game.Wait(0.5f);
            Assert.DoesNotContain("MeetingPanel", game.Screen());

            Next(game, 2);
            Assert.Contains("MeetName: Tom", game.Screen());
            game.Key("Escape");
            game.Wait(0.5f);
            Assert.DoesNotContain("MeetingPanel", game.Screen());
            Next(game);
            // Key 2 picks the second choice, which adds 15 relation XP to Mira and announces it as
            // a top notice.
            game.Key("2");
            game.Wait(0.5f);
            Assert.Contains("notice [top]: Mira - Relation updated +15", game.Screen());

            game.Key("R");
            var screen = game.Screen();
            // Met characters' cards come first with their names and portraits, followed by locked
            // placeholders. With two characters met, no placeholder numbered 2 is left.
            Assert.Contains("CardName: Mira\n  Portrait (image): mira_card\n  CardName: Tom\n  Portrait (image): tom_card\n  Portrait (image): locked_card_3", screen);
            Assert.DoesNotContain("locked_card_2", screen);
            // Card #1 is Mira's. The +15 from level 1 leaves level 2 with 5 XP, the same result
            // the restored-relations test gets, and the bar reads 0.25.
            game.Click("Card(Clone)#1");
            screen = game.Screen();
            Assert.Contains("DetailsDescription: Runs the bakery", screen);
            Assert.Contains("DetailsLevel: 2\n  DetailsXp (bar): 0.25\n  DetailsPortrait (image): mira_portrait", screen);
        }

        [Fact]
        public void Name_override_shows_as_the_new_name_until_removed_and_comes_back_with_a_load()
        {
            using var game = NewGame();
            ToFirstChoice(game);
            // Choice 1 leads to the scene where a name override is applied. Two lines later the
            // speaker shows the overridden name, and F5 saves at that point.
            game.Key("1");
            game.Wait(3f);
            Next(game, 2);
            Assert.Contains("Speaker: Old Kellan", game.Screen());
            game.Key("F5");
            Next(game);
            game.Wait(1f);
            Assert.Contains("MeetName: Old Kellan", game.Screen());
            game.Key("Escape");
            Next(game, 2);
            game.Key("R");
            game.Wait(0.5f);
            // By the time the relations window is opened the override is gone, so the card shows
            // the plain name.
            Assert.Contains("CardName: Stranger", game.Screen());
            game.Key("R");
            // F9 loads the save made while the override was active, so the override comes back
            // along with the line.
            game.Key("F9");
            game.Wait(1f);
            Assert.Contains("Line: People here call me Old Kellan.\n  Speaker: Old Kellan", game.Screen());
        }

        [Fact]
        public void End_tag_opens_the_end_screen_with_the_version_and_its_links()
        {
            using var game = NewGame();
            var opened = new List<string>();
            // Records each URL the end screen asks to open, in order, for the comparison at the
            // end.
            Application.urlOpened += opened.Add;
            ToFirstChoice(game);
            // Choice 2 followed by three lines reaches the end tag, which opens the end screen.
            game.Key("2");
            game.Wait(3f);
            Next(game, 3);
            Assert.Contains("EndVersion: " + Application.version, game.Screen());
            game.Click("EndPatreon");
            Assert.Contains("EndFeedback: Opened patreon site for updates.", game.Screen());
            game.Click("EndDiscord");
            Assert.Contains("EndFeedback: Opened discord server link for updates.", game.Screen());
            // Each end-screen button opens its link once, in the order the buttons were clicked.
            Assert.Equal(new[] { Socials.PatreonLink, Socials.DiscordLink }, opened);
        }

        static RelationLevelStock Stock(int maxLevel, bool canExceed)
        {
            var stock = ScriptableObject.CreateInstance<RelationLevelStock>();
            (stock.maxLevel, stock.currentXpCanExceedMaxLevel) = (maxLevel, canExceed);
            // Only levels 1 to 3 get entries whatever maxLevel is, so levels above 3 take the
            // missing-entry path.
            for (var level = 1; level <= 3; level++)
                stock.entries.Add(new RelationLevelStockEntry { id = level.ToString(), level = level, xpRequiredAtThisLevel = 10 << (level - 1) });
            return stock;
        }

        // Levels 1-3 need 10, 20, 40 XP; level 4 and up have no entry.
        [Theory]
        [InlineData(5, false, 1, 0, 45, 3, 15, 45)]   // carries over two level-ups
        [InlineData(3, false, 1, 5, 100, 3, 0, 25)]   // stops at the max level, the rest is dropped
        [InlineData(3, true, 1, 0, 100, 3, 70, 100)]  // keeps the rest past the max level when allowed
        [InlineData(3, false, 3, 4, 10, 3, 4, 0)]     // nothing is added at the max level
        [InlineData(5, false, 3, 0, 50, 4, 0, 40)]    // a level missing from the table stops levelling
        public void Added_xp_levels_up_from_the_level_table(int maxLevel, bool canExceed, int level, int xp, int add, int newLevel, int newXp, int added)
        {
            // Worked rows: from level 1 with 0 XP, +45 spends 10 and then 20 to reach level 3,
            // keeping 15, since level 3 needs 40. With max level 3, from level 1 with 5 XP, +100
            // spends 5 and 20 to reach level 3, and the rest is dropped, so only 25 is counted.
            // Starting at level 3 with +50, 40 reaches level 4, which has no entry, so levelling
            // stops there with 0 XP and 40 counted.
            var relation = new RuntimeRelationData { Level = level, currentLevelXp = xp };
            // Init gives the relation the table built by Stock. The starting level and XP are
            // already set before it.
            relation.Init(Stock(maxLevel, canExceed));
            relation.AddXp(add);
            Assert.Equal((newLevel, newXp, added), (relation.Level, relation.currentLevelXp, relation.LastTotalXpAdded));
        }

        [Theory]
        [InlineData(3, 5, 35)]
        [InlineData(5, 7, 77)] // level 4 has no entry: counts 0
        public void Total_xp_sums_the_lower_levels_and_the_current_xp(int level, int xp, int total)
        {
            var relation = new RuntimeRelationData { Level = level, currentLevelXp = xp };
            relation.Init(Stock(5, false));
            // Total XP sums the requirement of every level below the current one, plus the current
            // XP. Level 3 with 5 XP gives 10+20+5=35. Level 5 with 7 XP gives 10+20+40+0+7=77,
            // because level 4 has no entry.
            Assert.Equal(total, relation.GetTotalXp());
        }

        [Fact]
        public void A_relation_is_found_by_id_in_any_case_and_met_once()
        {
            // Started without Play.Start, so this run does not set the saves folder variable.
            using var game = GameRunner.Start("MainMenu");
            var relations = Get<RelationsManager>();
            var updates = new List<string>();
            // Each update is recorded as the character id plus the update's source.
            relations.RelationUpdated += u => updates.Add(u.RuntimeRelationData.Character.GetID() + " " + u.source);
            // AddXp on a character not yet met already raises an "XP" update. The first meeting
            // raises "Meet", and the repeat with "TOM" raises nothing, so the meeting happens once
            // and the id match ignores case.
            relations.AddXp("tom", 5);
            relations.MeetCharacter("tom");
            relations.MeetCharacter(new PriretroCharacterLibraryEntry { id = "TOM" });
            Assert.Equal(new[] { "tom XP", "tom Meet" }, updates);
            // The relation created by AddXp is first in the list, and a lookup with "Tom" returns
            // that same instance.
            Assert.Same(relations.GetAllRelations()[0], relations.GetRelationByCharacter(new PriretroCharacterLibraryEntry { id = "Tom" }));
        }

        [Fact]
        public void Restored_relations_level_up_from_the_level_table()
        {
            using var game = GameRunner.Start("MainMenu");
            var relations = Get<RelationsManager>();
            var mira = (PriretroCharacterLibraryEntry)Get<ICharacterManager>().GetCharacterDefinedInGameByIdOrNameOrAlias("mira");
            // The relation is restored with the source "SAVE". Adding 15 XP to it then takes level
            // 1 to level 2 with 5 XP left, so the restored relation levels up from the same table
            // as one created in play.
            relations.SetAllRelations(new List<RuntimeRelationData> { new() { Character = mira, Level = 1, Meet = true } }, "SAVE");
            relations.AddXp("mira", 15);
            Assert.Equal((2, 5), (relations.GetAllRelations()[0].Level, relations.GetAllRelations()[0].currentLevelXp));
        }

        [Theory]
        [InlineData("ADD", "Old Kellan")]
        [InlineData("REMOVE", "Stranger")]
        [InlineData("Add", "Stranger")] // any mode but ADD removes
        public void Name_override_tag_adds_with_spaces_or_removes(string mode, string shown)
        {
            using var game = GameRunner.Start("MainMenu");
            var ware = new NameOverrideWare(Get<CommandManager>());
            // A first ADD run sets an override, so each row checks what its second run does to an
            // existing override.
            ware.Run(new NameOverrideVerbOption { Id = "kellan", NewName = "Someone", Mode = "ADD" }, "");
            ware.Run(new NameOverrideVerbOption { Id = "kellan", NewName = "Old_Kellan", Mode = mode }, "");
            // ADD turns the underscore in Old_Kellan into a space. REMOVE and "Add" both remove
            // the override, leaving the plain name, because the mode is compared with case.
            Assert.Equal(shown, Get<ICharacterManager>().GetCharacterDefinedInGameByIdOrNameOrAlias("kellan").GetName());
        }
    }
}
