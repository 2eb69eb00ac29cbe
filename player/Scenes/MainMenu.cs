// The MainMenu scene: the menu's buttons, options and exit screens, version popup, save/load menu and console button.
using Architecture;
using PRIRETRO;
using TMPro;
using UnityEngine.UI;
using Zenject;

namespace Player.Scenes
{
    public static class MainMenu
    {
        public static void Build()
        {
            B.Go("SceneContext").AddComponent<SceneContext>();
            var canvas = B.Go("Canvas");
            // The menu component is created first so the buttons can bind its methods; the fields
            // it needs are given in the Add call below, once those objects exist.
            var menu = B.Go("MainMenu").AddComponent<PRIRETRO.MainMenu>();
            var options = B.View("OptionsScreen", canvas);
            B.Text("OptionsText", options, "Options");
            B.Btn("CloseOptions", options, "Back", menu.HideOptions);
            var exit = B.View("ExitScreen", canvas);
            B.Text("ExitQuestion", exit, "Leave the game?");
            B.Btn("ExitYes", exit, "Yes", menu.ExitApplication);
            B.Btn("ExitNo", exit, "No", menu.HideExitScreen);
            var popup = B.Go("VersionPopup", canvas, false);
            B.Btn("VersionPopupButton", popup, "Get it on Patreon", menu.VersionDialogButtonClick);
            var continueButton = B.Btn("Continue", canvas, "Continue", menu.ContinueButtonClick);
            var devStory = B.Btn("DevStory", canvas, "Test story", menu.DevStoryButtonClick).gameObject;
            // The test-story button is built and handed to the menu but starts inactive.
            devStory.SetActive(false);
            var saveLoad = SaveLoadMenu.Build(canvas);
            // The Patreon and Continue label fields get the text objects of their own buttons,
            // read with B.Label, and the save/load fields get the one menu built above with the
            // ViewMono from the same object.
            menu.gameObject.Add<PRIRETRO.MainMenu>(
                ("startNewGameKnot", "Prologue"),
                ("patreonTMP", B.Label(B.Btn("Patreon", canvas, "Patreon", menu.OpenPatreon))),
                ("optionsView", options), ("exitScreenView", exit),
                ("continueButton", continueButton.gameObject), ("continueButtonTMP", B.Label(continueButton)),
                ("newGameButton", B.Btn("NewGame", canvas, "New game", menu.StartNewGameButtonClick).gameObject),
                ("devStoryButton", devStory),
                ("exitButton", B.Btn("Exit", canvas, "Exit", menu.ExitButtonClicked).gameObject),
                ("PopupVersionPanel", popup), ("PopupVersionTitleTMP", B.Text("VersionTitle", canvas)),
                ("PopupVersionDescTMP", B.Text("VersionDesc", popup, "A new version is out.")),
                ("GameVersionTMP", B.Text("GameVersion", canvas)),
                ("_saveLoadUIMono", saveLoad), ("saveLoadViewMono", saveLoad.GetComponent<ViewMono>()),
                ("onEnterBGM", B.Sound("MainMenuTheme")));
            // These buttons only call the menu's methods and are not handed to it.
            B.Btn("Load", canvas, "Load", menu.LoadButtonClick);
            B.Btn("Options", canvas, "Options", menu.OptionsButtonClick);
            B.Btn("ItchIO", canvas, "itch.io", menu.OpenItchIO);
            B.Btn("SubscribeStar", canvas, "SubscribeStar", menu.OpenSubscribeStar);
            B.Btn("Discord", canvas, "Discord", menu.OpenDiscord);
            B.Btn("PatreonLogin", canvas, "Log in with Patreon", menu.LoginWithPatreonButton);
            B.Btn("CheckUpdates", canvas, "Check for updates", menu.RefreshVersionDialog);
            var special = B.Btn("ConsoleButton", canvas, "");
            // The console button has no label; its listener is added afterwards because the
            // QuantumConsoleSpecialButtonMono it calls is put on the button's own object, which
            // exists only once the button is built.
            special.onClick.AddListener(special.gameObject.AddComponent<QuantumConsoleSpecialButtonMono>().ButtonClick);
        }

    }
}
