/*
 * Connects a report form to the injected USDiagnosticManager. ShowFormAndFill creates a report and
 * tags it with a bug category, SendReport copies the input text into the report's summary and
 * submits it, and CancelUserReport discards it. The input is cleared on enable, on cancel and
 * whenever the manager raises UserReportSubmitting, and that subscription lasts from OnEnable to
 * OnDisable.
 */
using System;
using Cysharp.Threading.Tasks;
using Unity.Cloud.UserReporting;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace PRIRETRO
{
    public class USDiagnosticSenderMono : MonoBehaviour
    {
        [Inject] private USDiagnosticManager _diagnosticManager;

        public bool IsHotkeyEnabled;

        public bool isShowingError;

        public Image ThumbnailViewer;

        public InputField Input;
        public GameObject SubmittingPopup;

        public Button UserReportButton;

        public Canvas UserReportForm;

        public GameObject ErrorPopup;

        private void OnEnable()
        {
            _diagnosticManager.UserReportSubmitting += OnReportSubmit;
            ClearForm();
        }

        private void OnDisable()
        {
            _diagnosticManager.UserReportSubmitting -= OnReportSubmit;
        }

        public void SendReport()
        {
            // Requires CurrentUserReport to be non-null. The submit task is not awaited, so its
            // Result is discarded.
            _diagnosticManager.CurrentUserReport.Summary = Input.text;
            _diagnosticManager.SubmitUserReport();
        }

        private void OnReportSubmit()
        {
            ClearForm();
        }

        public void ShowFormAndFill()
        {
            // The tags below rely on CreateUserReport having set CurrentUserReport synchronously,
            // and its return value is ignored.
            _diagnosticManager.CreateUserReport();

            // The category is added both as a dimension and as a field under the same name and
            // value.
            _diagnosticManager.CurrentUserReport.Dimensions.Add(new UserReportNamedValue("Category", "bug"));
            _diagnosticManager.CurrentUserReport.Fields.Add(new UserReportNamedValue("Category", "bug"));
        }

        public void CancelUserReport()
        {
            _diagnosticManager.CurrentUserReport = null;
            ClearForm();
        }

        private void ClearForm()
        {
            Input.text = null;
        }

        async UniTask ClearError()
        {
            // Resets the flag after ten seconds, and RefreshUI must then be called for the popup
            // to reflect it.
            await UniTask.Delay(10000);
            isShowingError = false;
        }


        public void RefreshUI()
        {
            if (ErrorPopup != null) ErrorPopup.gameObject.SetActive(isShowingError);
        }

        void SetThumbnail(UserReport userReport)
        {
            if (userReport != null && ThumbnailViewer != null)
            {
                // Decodes the thumbnail's Base64 data into a 1x1 placeholder texture, which
                // LoadImage resizes. The sprite then spans the whole texture with a centered
                // pivot.
                var dataBytes = Convert.FromBase64String(userReport.Thumbnail.DataBase64);
                var texture = new Texture2D(1, 1);
                texture.LoadImage(dataBytes);
                ThumbnailViewer.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f));
                ThumbnailViewer.preserveAspect = true;
            }
        }
    }
}
