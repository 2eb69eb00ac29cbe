// The MainScene: dialogue layers, bottom bar, corner panel, windows (history, relations, map, quests), meeting and details cards,
// end screen, save/load menu, notice places and subscribers, the seven save handlers, bug report form, the installer and its context.
using System;
using System.Linq;
using Architecture;
using Background;
using Dialogue;
using Notifications;
using PRIRETRO;
using Questing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Zenject;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;

namespace Player.Scenes
{
    public static class Main
    {

        /// <summary>
        /// Builds a window as a view with its own Close button, named "Close" plus the window's
        /// name, that closes the view at once, then puts a WindowMono holding that view on the same
        /// object; the history, quests, map and relations windows are all made this way.
        /// </summary>
        static WindowMono Window(string name, GameObject parent)
        {
            var view = B.View(name, parent);
            B.Btn("Close" + name, view, "Close", view.CloseInstantly);
            return view.gameObject.Add<WindowMono>(("view", view));
        }

        public static void Build()
        {
            var context = B.Go("SceneContext");
            context.AddComponent<SceneContext>();
            // The controller exists from the start because the ClickPlace, the Save and Load
            // buttons and the Menu button below are handed it or its methods; the views it needs
            // are given to it only at the end of Build, once they all exist.
            var controller = B.Go("MainSceneController").AddComponent<MainSceneController>();
            var canvas = B.Go("Canvas");
            // The place name "bot" is shared with the chat UI below, and this same background is
            // later handed to the scene controller and to its save handler.
            var background = B.Go("Background", canvas).Add<PRIRETROBackgroundPlace>(("placeName", "bot"));

            var click = B.View("ClickPlace", canvas);
            var chat = B.View("BottomChat", canvas);
            var line = B.Text("Line", chat);
            // One writer is handed to both the chat UI and the click place, so both work with the
            // text that the Line object shows.
            var writer = line.gameObject.Add<TextWriterMono>(("textTMP", line));
            var chatUI = chat.gameObject.Add<ChatBaseUI>(("placeName", "bot"), ("textWriter", writer), ("speakerTMP", B.Text("Speaker", chat)));
            var clickPlace = click.gameObject.Add<ClickPlace>(("_mainSceneController", controller), ("onClickSound", B.Sound("DialogueClick")), ("textWriterMono", writer));
            // The full-screen click view gets a plain Button whose only listener is
            // ClickPlace.Click.
            click.gameObject.AddComponent<Button>().onClick.AddListener(clickPlace.Click);

            var choices = B.View("ChoiceLayer", canvas);
            var choiceLayer = choices.gameObject.Add<ChoiceScreenLayer>(("viewMono", choices), ("choiceButtonPrefab", ChoicePrefab()),
                ("content", B.Go("Choices", choices).Add<VerticalLayoutGroup>().transform), ("soundOnChosing", B.Sound("ChoiceClick")));

            var history = Window("HistoryWindow", canvas);
            var historyUI = history.gameObject.Add<HistoryChatUIMono>(("content", B.Go("HistoryLines", history).transform));
            var quests = Window("QuestsWindow", canvas);
            var questPanel = quests.gameObject.Add<QuestPanelUI>(("view", quests.view), ("listTMP", B.Text("QuestList", quests)));
            var map = Window("MapWindow", canvas);
            MapPlaces(map);
            var relations = Window("RelationsWindow", canvas);
            var details = Details(canvas);
            // Enumerable.Range(1, 5) counts 1 to 5, so the locked placeholders get the five
            // sprites locked_card_1 to locked_card_5; the details panel goes in twice, as its
            // component and as the ViewMono on the same object.
            var relationCards = relations.gameObject.Add<RelationCardsUI>(("ViewMono", relations.view),
                ("ListContent", B.Go("Cards", relations)), ("ItemPrefab", CardPrefab()),
                ("CharacterCardDetailsPanel", details), ("characterCardDetailsPanelViewMono", details.GetComponent<ViewMono>()),
                ("AddPlaceHolderLocked", true), ("PlaceHolderLockedSprites", Enumerable.Range(1, 5).Select(i => B.Art("locked_card_" + i)).ToList()));
            // The meeting panel is built only now because it takes both the relation cards and the
            // details panel; it is then given back to the relation cards, so each of the two holds
            // the other.
            relationCards.gameObject.Add<RelationCardsUI>(("_cardMeetingPanel", Meeting(canvas, relationCards, details)));

            var bar = B.View("BottomButtons", canvas);
            var menu = bar.gameObject.AddComponent<VNBottomLineButtonsMenu>();
            var saveLoad = SaveLoadMenu.Build(canvas);
            // SaveLoadMenu.Build puts the ViewMono and the SaveLoadUIMono on one object, so the
            // view is read back from the returned component.
            var saveLoadView = saveLoad.GetComponent<ViewMono>();
            // Only Skip, Auto and History get a toggle component on their button, kept by the
            // menu; the other bar buttons are plain.
            menu.skipTextSpriteMonoUI = Toggle(B.Btn("Skip", bar, "Skip", menu.SkipButtonPressed));
            menu.autoTextSpriteMonoUI = Toggle(B.Btn("Auto", bar, "Auto", menu.AutoButtonPressed));
            menu.historyTextSpriteMonoUI = Toggle(B.Btn("History", bar, "History", menu.HistoryButtonPressed));
            (menu.historyView, menu.historyWindow) = (history.view, history);
            B.Btn("Undo", bar, "Undo", menu.UndoButtonPressed);
            B.Btn("QSave", bar, "Q.Save", menu.QSaveButtonPressed);
            B.Btn("QLoad", bar, "Q.Load", menu.QLoadButtonPressed);
            B.Btn("UI", bar, "UI", menu.UIButtonPressed);
            // Save and Load each pass two actions: opening the one shared save/load view and the
            // controller's call for that mode.
            B.Btn("Save", bar, "Save", saveLoadView.OpenInstantly, controller.OpenSaveMenu);
            B.Btn("Load", bar, "Load", saveLoadView.OpenInstantly, controller.OpenLoadMenu);
            B.Btn("Menu", bar, "Menu", controller.ToMainMenu);

            var corner = B.View("TopRightButtons", canvas, true);
            var extender = B.View("ExtenderView", corner);
            var content = B.View("ButtonsContent", corner);
            var top = corner.gameObject.AddComponent<TopRightButtons>();
            B.Btn("Extender", corner, "...", top.ExtenderClick);
            // Each corner button sits in its own view under ButtonsContent, named after the
            // button, and that view is what TopRightButtons receives as the button's view.
            ViewMono Corner(string name, Action onClick)
            {
                var view = B.View(name + "ButtonView", content, true);
                B.Btn(name, view, name, onClick);
                return view;
            }
            // Corner is called inside this list, after top exists, because each button binds one
            // of top's click methods; every corner button is paired with its window and the
            // window's view.
            top.gameObject.Add<TopRightButtons>(("ExtenderViewMono", extender), ("ButtonsContentViewMono", content),
                ("RelationsButtonView", Corner("Relations", top.RelationsClick)), ("RelationsView", relations.view), ("RelationsWindow", relations),
                ("MapButtonView", Corner("Map", top.MapClick)), ("MapView", map.view), ("MapWindow", map),
                ("QuestsButtonView", Corner("Quests", top.QuestsClick)), ("QuestsView", quests.view), ("QuestsWindow", quests));

            var end = B.View("EndScreen", canvas);
            B.Text("EndText", end, "Thank you for playing!");
            var endUI = end.gameObject.Add<EndScreenUI>(("_clickedFeedbackTMP", B.Text("EndFeedback", end, "", false)), ("_versionTMP", B.Text("EndVersion", end)));
            B.Btn("EndPatreon", end, "Patreon", endUI.PatreonButton);
            B.Btn("EndDiscord", end, "Discord", endUI.DiscordButton);

            // One notification place per name, "top" and "rightSide", each on an object named
            // "Notices " plus that name.
            foreach (var place in new[] { "top", "rightSide" }) B.Go("Notices " + place, canvas).Add<NotificationPlace>(("placeName", place));
            var notices = B.Go("NoticeSubscribers");
            notices.Add<QuestToNotificationMono>(("questsView", quests.view));
            notices.Add<SaveToNotificationMono>(("SaveSprite", B.Art("save_icon")));
            notices.Add<RelationToNotificationSubscriber>(("relationCardsUI", relationCards));
            var list = B.Go("NotificationList", canvas);
            // The UI Toolkit document gets a ListView named character-list in its root, and the
            // template given to NotificationView builds a Label named title.
            var document = list.AddComponent<UIDocument>();
            document.rootVisualElement.Add(new ListView { name = "character-list" });
            list.Add<NotificationView>(("m_ListEntryTemplate", new VisualTreeAsset { name = "NotificationEntry", build = e => e.Add(new Label { name = "title" }) }));

            // All save handlers sit on the one Savables object; the background and chat handlers
            // are given the exact place components built above.
            var savables = B.Go("Savables");
            savables.AddComponent<NameOverrideSaveHandlerMono>(); // restored first: the chat line's speaker shows the restored name
            savables.AddComponent<AudioSaveHandlerMono>();
            savables.Add<BackgroundPlaceSaveMono>(("backgroundControllerMono", background));
            savables.Add<ChatPlaceSaveMono>(("_chatPlaceSaveMono", chatUI));
            savables.Add<MainSceneSaveHandlerMono>(("_mainSceneController", controller));
            savables.AddComponent<QuestsSaveHandlerMono>();
            savables.AddComponent<RelationsSaveHandlerMono>();

            BugReport(canvas);

            controller.gameObject.Add<MainSceneController>(("BackgroundPlace", background), ("BottomChatView", chat), ("BottomButtonsView", bar),
                ("ClickLayerView", click), ("ChoiceLayerView", choices), ("TopButtonsView", corner), ("HistoryView", history.view), ("_saveLoadUIMono", saveLoad));
            // The installer on the SceneContext made at the top receives the parts built above;
            // the bottom menu goes in twice, as VNBottomLineButtonsMenu and as
            // BottomVNButtonsView.
            context.Add<MainSceneInstaller>(("VNBottomLineButtonsMenu", menu), ("QuestPanelUI", questPanel), ("relationCardsUI", relationCards),
                ("TRButtonsPanelView", top), ("BottomVNButtonsView", menu), ("ClickPlace", clickPlace), ("ChoiceScreenLayer", choiceLayer),
                ("historyChatUIMono", historyUI), ("BottomLayerChatPlace", chatUI));
        }

        static ToggleTextSpriteMonoUI Toggle(Button b) => b.gameObject.AddComponent<ToggleTextSpriteMonoUI>();

        static GameObject ChoicePrefab()
        {
            // A prefab object: TextMeshProUGUI and Button sit on its root, and its key text is a
            // child handed to ChoiceButtonUI.
            var go = GameObject.CreatePrefab("Choice");
            go.AddComponent<TextMeshProUGUI>();
            go.AddComponent<Button>();
            go.Add<ChoiceButtonUI>(("keyTMP", B.Text("Key", go)));
            return go;
        }

        static CharacterCardItemUI CardPrefab()
        {
            // The card has two buttons, one on its root and one on the Wrapper child; only the
            // wrapper's is handed to CharacterCardItemUI, and the lock image uses the card_lock
            // art.
            var go = GameObject.CreatePrefab("Card");
            go.AddComponent<Button>();
            var wrapper = B.Go("Wrapper", go);
            return go.Add<CharacterCardItemUI>(("wrapper", wrapper.transform), ("Button", wrapper.AddComponent<Button>()),
                ("CharacterNameTMP", B.Text("CardName", wrapper)), ("characterImage", B.Img("Portrait", wrapper)), ("LockImage", B.Img("Lock", wrapper, "card_lock")));
        }

        static CharacterCardDetailsUI Details(GameObject parent)
        {
            // The close button closes this view, and the component goes on the view's own object,
            // which is why callers find the ViewMono with GetComponent on the returned panel.
            var view = B.View("CharacterDetails", parent);
            var panel = B.Go("DetailsPanel", view);
            B.Btn("CloseDetails", view, "Close", view.CloseInstantly);
            return view.gameObject.Add<CharacterCardDetailsUI>(("_viewMono", view), ("Panel", panel),
                ("nameTMP", B.Text("DetailsName", panel)), ("descTMP", B.Text("DetailsDescription", panel)), ("lvlTMP", B.Text("DetailsLevel", panel)),
                ("lvlXpSlider", B.Go("DetailsXp", panel).AddComponent<Slider>()), ("characterImage", B.Img("DetailsPortrait", panel)));
        }

        static CardMeetingPanel Meeting(GameObject parent, RelationCardsUI cards, CharacterCardDetailsUI details)
        {
            var view = B.View("MeetingPanel", parent);
            var cardPanel = B.Go("MeetCard", view);
            var card = cardPanel.Add<CardItemMeetingMono>(("panel", cardPanel), ("characterImage", B.Img("MeetPortrait", cardPanel)),
                ("lockImage", B.Img("MeetLock", cardPanel, "card_lock")), ("unlockImage", B.Img("MeetUnlock", cardPanel, "card_unlock")),
                ("charNameTMP", B.Text("MeetName", cardPanel)));
            var buttons = B.Go("MeetButtons", view);
            // The Details and Close buttons go under the buttons object, which the panel also
            // receives; they are bound only after the panel exists since they call its methods.
            var meeting = view.gameObject.Add<CardMeetingPanel>(("_viewMono", view), ("_cardItemMeetingMono", card),
                ("permaSprayVFX", B.Go("Spray", view)), ("blowAnimationVFX", B.Go("Blow", view)), ("buttonsPanel", buttons),
                ("relationCardsUI", cards), ("_characterCardDetails", details), ("_characterCardDetailsViewMono", details.GetComponent<ViewMono>()),
                ("startAudioSound", B.Sound("CardMeetStart")), ("blowSound", B.Sound("CardBlow")));
            B.Btn("Details", buttons, "Details", meeting.ShowCardDetailsButton);
            B.Btn("CloseMeeting", buttons, "Close", meeting.ClosePanelButton);
            return meeting;
        }

        /// <summary>
        /// One entry of MapPlaces.json: the place's id, its shown name and the OverrideToLocked
        /// flag passed on to MapPlaceUI.
        /// </summary>
        class Place { public string PlaceId, PlaceName; public bool OverrideToLocked; }

        static void MapPlaces(WindowMono map)
        {
            var places = B.Go("Places", map);
            map.gameObject.Add<MapUI>(("feedbackTMP", B.Text("MapFeedback", map)), ("placesContent", places), ("places", B.L<MapPlaceUI>()));
            // Each entry becomes one child of Places named by its PlaceId, with its own wrapper,
            // title, lock image and button; an empty array leaves the map with no places.
            foreach (var p in Data.Load<Place[]>("MapPlaces.json"))
            {
                var go = B.Go(p.PlaceId, places);
                var wrapper = B.Go("Wrapper", go);
                var ui = go.Add<MapPlaceUI>(("PlaceId", p.PlaceId), ("PlaceName", p.PlaceName), ("OverrideToLocked", p.OverrideToLocked),
                    ("Wrapper", wrapper), ("titleTMP", B.Text("PlaceTitle", wrapper)), ("LockImage", B.Img("PlaceLock", wrapper)),
                    ("UnlockedSprite", B.Art("place_open")), ("LockedSprite", B.Art("place_locked")), ("_button", go.AddComponent<Button>()));
                // GetComponent finds the one Button added just above as _button, so clicks go to
                // the place's ButtonClick.
                ui.GetComponent<Button>().onClick.AddListener(ui.ButtonClick);
                // The casts give the method groups a delegate type, which a tuple element needs
                // before it can hold them.
                go.Add<PointerTrigger>(("enter", (Action)ui.PointerEnter), ("exit", (Action)ui.PointerExit));
            }
        }

        static void BugReport(GameObject parent)
        {
            var sender = B.Go("BugReport", parent).AddComponent<USDiagnosticSenderMono>();
            var form = B.View("BugReportForm", sender);
            sender.Input = B.Go("ReportText", form).AddComponent<InputField>();
            sender.UserReportForm = form.gameObject.AddComponent<Canvas>();
            sender.ThumbnailViewer = B.Img("Thumbnail", form);
            sender.SubmittingPopup = B.Go("Submitting", form, false);
            sender.ErrorPopup = B.Go("ReportError", form, false);
            // Reporting opens the form and has the sender fill it; Send and Cancel each also close
            // the form.
            sender.UserReportButton = B.Btn("ReportBug", sender, "Report a bug", form.OpenInstantly, sender.ShowFormAndFill);
            B.Btn("SendReport", form, "Send", sender.SendReport, form.CloseInstantly);
            B.Btn("CancelReport", form, "Cancel", sender.CancelUserReport, form.CloseInstantly);
        }
    }
}
