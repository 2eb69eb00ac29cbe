/*
 * A save or load slot tile that shows a save's preview image, title, age and save type, and passes
 * clicks to its parent SaveLoadUIMono. Entry is staggered across tiles through a static delay that
 * each AnimateEntry call increases, then a DOTween move from offset back to zero. Preview textures
 * go through a static one-frame gate, so at most one tile starts an undecoded preview in a given
 * frame. SetInfo fills a tile and SetAsEmpty turns it into an add slot. SaveSlotRuntimeData is
 * what a pending preview task checks before it writes the texture.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using MessagePipe;
using Serialization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Architecture;
using TMPro;
using UnityEngine.InputSystem;

namespace PRIRETRO
{
    public class SaveSlotItemUI : MonoBehaviour
    {
        SaveLoadUIMono _parent;
        
        [SerializeField] private Transform animationTarget;
        [SerializeField] private RawImage imagePreview;
        [SerializeField] private TextMeshProUGUI titleTMP;
        [SerializeField] private TextMeshProUGUI differenceTimeTMP;
        [SerializeField] private GameObject saveTypeGO;
        [SerializeField] private TextMeshProUGUI saveTypeTMP;
        [SerializeField] private GameObject blinkGO;

        /// <summary>
        /// Its interactable flag is what ButtonClick checks before it forwards a click.
        /// </summary>
        public Button Button;
        
        /// <summary>
        /// Null for an empty tile. A queued preview task compares its FilePath with its own slot's
        /// path, so a tile reused or emptied in the meantime keeps its new state.
        /// </summary>
        public SaveSlotRuntimeData? SaveSlotRuntimeData;

        public Sprite emptyGraphic;

        public Sprite addGraphic;

        /// <summary>
        /// Static, so every tile adds to and waits on the same value. Nothing in this class sets it
        /// back to zero.
        /// </summary>
        public static int appearAnimationDelayMs = 0;

        public int appearDurationMs = 100;
        public int appearDelayMs = 100;
        public Vector3 offset = new Vector3();

        private DG.Tweening.Tweener appearTweener;
        public ImageAlphaFiditerMono FiditerMono;


        private CancellationTokenSource _blinkCts;

        /// <summary>
        /// Shows the blink object and starts the fiditer on the linked token. A sec of 0 leaves the
        /// blink running with no timed stop. Otherwise, for example, sec 3 waits 3000 ms and then
        /// stops the fiditer and hides blinkGO, unless the tile was destroyed or lcts was canceled
        /// first.
        /// </summary>
        public async UniTask BlinkAsync(int sec = 0, CancellationToken token = default)
        {
            var lcts = _blinkCts = _blinkCts.RefreshAndLinkWithEx(token);
            
            blinkGO.SetActive(true);
            FiditerMono.ShowAndStart(lcts.Token).Forget();
            
            if (sec == 0)
                return;

            await UniTask.Delay(sec * 1000,cancellationToken: lcts.Token);

            // The wait can end after the tile is gone or after a newer blink has taken over, so
            // the hide steps run only when nothing was canceled.
            if (this.IsNull() || this.GetCancellationTokenOnDestroy().IsNullOrCanceled() || lcts.IsNullOrCanceled()) 
                return;

            if(FiditerMono != null) FiditerMono.StopFigit(true);
            if(blinkGO != null) blinkGO.SetActive(false);
        }
        
        void OnEnable()
        {
            // Both start hidden on every enable, so AnimateEntry is what reveals the content and
            // BlinkAsync is what shows the blink.
            animationTarget.gameObject.SetActive(false);
            blinkGO.SetActive(false);
        }

        void OnDisable()
        {
            // Completing jumps the tween to its end, so a tile disabled mid-move keeps its content
            // at the zero position.
            appearTweener?.Complete();
        }

        public async UniTask AnimateEntry(bool incrementDelay = true)
        {
            // Three tiles with appearDelayMs 100, starting from 0, wait 100, 200 and 300 ms, which
            // staggers them. With false, the tile waits the current total and does not add to it.
            if (incrementDelay)
            {
                appearAnimationDelayMs += appearDelayMs;
            }
            
            animationTarget.localPosition = offset;

            await UniTask.Delay(appearAnimationDelayMs);
            
            // The tile can be destroyed during the delay; Unity's overloaded null check catches
            // that before the object is touched.
            if(animationTarget == null || animationTarget.gameObject == null) return;
            
            animationTarget.gameObject.SetActive(true);

            // appearDurationMs is in milliseconds, so 100 gives a 0.1 second move. SetLink ties
            // the tween's lifetime to this GameObject.
            appearTweener = animationTarget.DOLocalMove(Vector3.zero, appearDurationMs / 1000f)
                .SetLink(gameObject).SetAutoKill(true);
        }


        public void SetParent(SaveLoadUIMono parent)
        {
            _parent = parent;
        }

        public void SetInfo(SaveSlotRuntimeData saveSlotRuntimeData)
        {
            SaveSlotRuntimeData = saveSlotRuntimeData;
            titleTMP.SetText(saveSlotRuntimeData.Title);
            // A slot with a preview loads through the frame gate; one with none gets the empty
            // graphic at once.
            if (saveSlotRuntimeData.PreviewTexture != null)
            {
                QueueTexturePreviewFromSaveSlot(saveSlotRuntimeData).Forget();
            }
            else
            {
                imagePreview.texture = emptyGraphic.texture;
            }

            differenceTimeTMP.SetText(
                FormattedTimeDifference(saveSlotRuntimeData.DateTimeLocal));
            saveTypeTMP.SetText(saveSlotRuntimeData.SaveType);
        }

        /// <summary>
        /// Shared by all tiles. While it is true, other tiles' preview tasks wait in WaitWhile
        /// until the frame after it was set.
        /// </summary>
        private static bool thisFrameIsDecoding;
        private Texture2D _queuedTexture;
        private async UniTask QueueTexturePreviewFromSaveSlot(SaveSlotRuntimeData saveSlotRuntimeData)
        {
            await UniTask.WaitWhile(() => thisFrameIsDecoding);

            // The tile may have been set empty or to another slot meanwhile.
            if(this.GetCancellationTokenOnDestroy().IsNullOrCanceled() || SaveSlotRuntimeData?.FilePath != saveSlotRuntimeData.FilePath)
                return;

            bool startedDecoding = false;
            // Only an undecoded preview takes the gate. An already decoded one is assigned without
            // blocking other tiles.
            if (saveSlotRuntimeData.IsPreviewTextureExistAndDecoded == false)
            {
                thisFrameIsDecoding = true;
                startedDecoding = true;
            }

            if (saveSlotRuntimeData.PreviewTexture != null)
            {
                imagePreview.texture = saveSlotRuntimeData.PreviewTexture;    
            }

            if (startedDecoding)
            {
                // The gate is held until the next frame, which spreads decoding across frames when
                // many tiles load together.
                await UniTask.NextFrame();
                thisFrameIsDecoding = false;
            }
        }


        string FormattedTimeDifference(DateTime dateTimeLocal)
        {
            // The span is rounded with N0 in the current culture. At 59.6 s it shows "60s", 100
            // minutes becomes 1.67 hours and shows "2h", and a date in the future gives a negative
            // number of seconds.
            TimeSpan timeDifference = DateTime.Now - dateTimeLocal;
            
            string result;
            
            if (timeDifference.TotalSeconds < 60)
            {
                result = $"{timeDifference.TotalSeconds:N0}s";
            }
            else if (timeDifference.TotalMinutes < 60)
            {
                result = $"{timeDifference.TotalMinutes:N0}m";
            }
            else if (timeDifference.TotalHours < 24)
            {
                result = $"{timeDifference.TotalHours:N0}h";
            }
            else
            {
                result = $"{timeDifference.TotalDays:N0}d";
            }
            
            return result;
        }

        public void ToggleTypeLabel(bool v)
        {
            saveTypeGO.SetActive(v);
        }

        public void SetAsEmpty()
        {
            // Clearing SaveSlotRuntimeData also makes any queued preview task for this tile return
            // without setting a texture.
            imagePreview.texture = addGraphic.texture;
            titleTMP.SetText("Click to save");
            SaveSlotRuntimeData = null; 
        }

        public void SetInteractable(bool enabled)
        {
            Button.interactable = enabled;
        }

        public void ButtonClick()
        {
            // The button can also be called directly, so a non-interactable tile is ignored here
            // too. SetParent must have run before the first click.
            if (!Button.interactable) return;
            
            _parent.AnySaveSlotClicked(this).Forget();
        }


        private void OnDestroy()
        {
            // Kill with complete true sends the tween to its end before it is removed.
            appearTweener?.Kill(true);
        }
    }
}
