/*
 * Types shared by saving: the save kinds, the arguments of a save request, and the slot data read
 * back from a save file's header.
 */
using System;
using System.Threading;
using UnityEngine;

namespace Serialization
{
    public enum SaveType
    {
        MANUAL,
        AUTO,
        SCRIPTED,
        QUICK
    }

    public class RequestSaveArgs
    {
        public string SaveType;
        public string slotName;
        public CancellationToken token;
    }

    public struct SaveSlotRuntimeData
    {
        public string Title;
        /// <summary>
        /// A save type's name as text, compared by name when slots are listed.
        /// </summary>
        public string SaveType;
        public DateTime DateTimeUtc;
        public DateTime DateTimeLocal;
        public string FilePath;
        public Texture PreviewTexture;
        public bool IsPreviewTextureExistAndDecoded;
    }
}
