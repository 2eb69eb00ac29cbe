/*
 * A group tab on the save/load screen that shows a title, marks its selection with an image and
 * reports clicks to the SaveLoadUIMono given by SetParent.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PRIRETRO
{
    public class SaveLoadScreenGroupTabButton : MonoBehaviour
    {
        [System.NonSerialized]
        public string Title;

        [SerializeField]
        TextMeshProUGUI titleTMP;

        SaveLoadUIMono _parent;
        public Transform selectedImage;

        public void SetParent(SaveLoadUIMono parent)
        {
            _parent = parent;
        }
        public void SetTitle(string title)
        {
            titleTMP.SetText(title);
            Title = title;
        }

        public void SetSelected(bool v)
        {
            selectedImage.gameObject.SetActive(v);
        }

        public bool IsSelected()
        {
            // Selection is read from the image's own active flag, so it matches the last
            // SetSelected call even if a parent is hidden.
            return selectedImage.gameObject.activeSelf;
        }
        public void Click()
        {
            _parent.GroupTabClicked(this);
        }
    }
}
