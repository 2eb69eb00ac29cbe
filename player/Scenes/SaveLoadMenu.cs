// The save/load menu both MainMenu and MainScene hold: tabs, slot tiles (from prefabs), the side buttons and feedback.
using Architecture;
using PRIRETRO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Player.Scenes
{
    public static class SaveLoadMenu
    {
        /// <summary>
        /// Both side buttons are built with empty text inside their own views, and the UI gets each
        /// button, its view and its label. Callers take the ViewMono from the returned component's
        /// object, since the view and the UI share it.
        /// </summary>
        public static SaveLoadUIMono Build(Object parent)
        {
            var view = B.View("SaveLoad", parent);
            var left = B.View("LeftButtonView", view, true);
            var right = B.View("RightButtonView", view, true);
            var leftButton = B.Btn("LeftButton", left, "");
            var rightButton = B.Btn("RightButton", right, "");
            var ui = view.gameObject.Add<SaveLoadUIMono>(
                ("titleTMP", B.Text("SaveLoadTitle", view)),
                ("groupTabsContent", B.Go("Tabs", view).transform), ("groupTabPrefab", TabPrefab()),
                ("slotContent", B.Go("Slots", view).transform), ("slotPrefab", SlotPrefab()),
                ("leftButtonView", left), ("leftButton", leftButton), ("leftButtonTitleTMP", B.Label(leftButton)),
                ("rightButtonView", right), ("rightButton", rightButton), ("rightButtonTitleTMP", B.Label(rightButton)),
                ("feedbackTMP", B.Text("SaveLoadFeedback", view)),
                ("_popupDialogUI", B.Go("Popup", view).AddComponent<PopupDialogUI>()));
            // The sort buttons capture ui and call SetSorting with a fixed order each.
            B.Btn("SortNewest", view, "Newest first", () => ui.SetSorting(Sorting.Newest));
            B.Btn("SortOldest", view, "Oldest first", () => ui.SetSorting(Sorting.Oldest));
            B.Btn("SaveFolder", view, "Open save folder", ui.OpenSaveFolder);
            B.Btn("CloseSaveLoad", view, "Close", view.CloseInstantly);
            return ui;
        }

        static GameObject TabPrefab()
        {
            var go = GameObject.CreatePrefab("Tab");
            go.AddComponent<Button>();
            var tab = go.Add<SaveLoadScreenGroupTabButton>(("titleTMP", go.AddComponent<TextMeshProUGUI>()), ("selectedImage", B.Go("Selected", go).transform));
            // The click is bound through B.Call with the tab and the method's name, not with a
            // delegate, which would capture this prefab's own component rather than one on a copy.
            B.Call(go, tab, nameof(tab.Click));
            return go;
        }

        static GameObject SlotPrefab()
        {
            var go = GameObject.CreatePrefab("Slot");
            var tile = B.Go("Tile", go);
            var type = B.Text("SlotType", tile);
            var blink = B.Go("Blink", tile);
            // The slot's tile child is its animation target and holds the preview, texts, type
            // label and blink object; the root carries the Button.
            var slot = go.Add<SaveSlotItemUI>(
                ("animationTarget", tile.transform), ("imagePreview", B.Go("Preview", tile).AddComponent<RawImage>()),
                ("titleTMP", B.Text("SlotTitle", tile)), ("differenceTimeTMP", B.Text("SlotAge", tile)),
                ("saveTypeGO", type.gameObject), ("saveTypeTMP", type), ("blinkGO", blink),
                ("FiditerMono", blink.AddComponent<ImageAlphaFiditerMono>()), ("Button", go.AddComponent<Button>()),
                ("emptyGraphic", B.Art("slot_empty")), ("addGraphic", B.Art("slot_add")));
            // Bound by name for the same reason as the tab's click.
            B.Call(go, slot, nameof(slot.ButtonClick));
            return go;
        }
    }
}
