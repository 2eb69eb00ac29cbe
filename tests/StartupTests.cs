/*
 * Starts the game with no scene named, so it opens at the splash views, and checks that they open
 * one after another before the main menu loads. It also checks that objects kept across scenes
 * exist only once after the load, and that Escape skips the open splash view.
 */
using System.Linq;
using Architecture;
using Player;
using PRIRETRO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartupTests
    {
        [Fact]
        public void Splash_views_open_in_turn_then_the_main_menu_loads_keeping_project_objects()
        {
            using var game = GameRunner.Start();
            game.Wait(1f);
            Assert.Contains("views: SplashLogo", game.Screen());
            // The console object is taken during the splash. After the menu loads, the same
            // instance must be the only one, and the event system helper must also be single.
            var console = Object.FindObjectOfType<QuantumConsoleMono>();
            game.Wait(2f);
            Assert.Contains("views: SplashNotice", game.Screen());
            game.Wait(3f);
            Assert.Contains("scene: MainMenu", game.Screen());
            Assert.Same(console, Object.FindObjectsOfType<QuantumConsoleMono>().Single());
            Assert.Single(Object.FindObjectsOfType<EventSystemHelperMono>());
        }

        [Fact]
        public void Escape_skips_the_open_view_and_the_later_ones_open_at_once()
        {
            using var game = GameRunner.Start();
            game.Wait(0.5f);
            // Escape half a second in closes the logo. The notice is open 0.1 seconds later, and
            // the menu loads within 2 more seconds instead of the full timing.
            game.Key("Escape");
            game.Wait(0.1f);
            Assert.Contains("views: SplashNotice\n", game.Screen());
            game.Wait(2f);
            Assert.Contains("scene: MainMenu", game.Screen());
        }
    }
}
