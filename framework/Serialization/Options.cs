/*
 * Asset-held settings for the JSON output format, the save folder, and how many files are read per
 * frame.
 */
using UnityEngine;

namespace Serialization
{
    public class SerializationOptions : ScriptableObject
    {
        public bool indented = true;
    }

    public class SavingOptions : ScriptableObject
    {
        public string saveFolderName = "Saves";
        public int filesReadPerFrame = 5;
    }
}
