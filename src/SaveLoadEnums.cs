/*
 * Declares the sort order and save-or-load mode enums.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PRIRETRO
{
    public enum Sorting{Newest, Oldest}

    public enum SaveLoadUIMode{SAVE,LOAD}
}
