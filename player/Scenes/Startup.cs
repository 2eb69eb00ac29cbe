// The Startup scene: splash views in turn, a full-screen click that skips, the scene controller.
using System.Linq;
using PRIRETRO;
using Zenject;

namespace Player.Scenes
{
    public static class Startup
    {
        /// <summary>
        /// Splashes go to the controller in this order, and each view shows the text given here.
        /// </summary>
        static readonly (string name, string text)[] Splashes =
        {
            ("SplashLogo", "Logo"),
            ("SplashNotice", "All characters are fictional and adults. Thank you for playing!"),
        };

        public static void Build()
        {
            B.Go("SceneContext").AddComponent<SceneContext>();
            var canvas = B.Go("Canvas");
            var views = Splashes.Select(s =>
            {
                var view = B.View(s.name, canvas);
                B.Text("Text", view, s.text);
                // Every splash uses the same waits, 1500 ms open and 300 ms closed.
                return new StartupView { ViewMono = view, viewOpenWaitMs = 1500, viewClosedWaitMs = 300 };
            }).ToList();
            var controller = B.Go("StartupSceneController").Add<StartupSceneController>(("startupViews", views), ("timeoutMs", 3000f));
            // The screen-wide button has no label and is built after the controller because it
            // calls ScreenClickedButton.
            B.Btn("ScreenClick", canvas, "", controller.ScreenClickedButton);
        }
    }
}
