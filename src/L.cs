/*
 * Extension helpers that check an object or string for emptiness, write a message to the Unity
 * console through og when it is empty, and return whether it was.
 */
using UnityEngine;

namespace PRIRETRO
{
    public static class L
    {
        public static bool LogIfIsEmpty(this object obj)
        {
            if (obj == null)
            {
                og("Empty object");
                return true;
            }
            else return false;
        }
        
        /// <summary>
        /// Null and zero-length strings count as empty, but whitespace does not.
        /// </summary>
        public static bool LogIfIsEmpty(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                og("String empty ");
                return true;
            }
            else return false;
        }

        static public void og(string message)
        {
            Debug.Log(message);
        }
    }
}
