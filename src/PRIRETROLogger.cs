/*
 * Logger bound through the architecture's ILogger interface. Both Log overloads write to the Unity
 * console through Debug.Log only when the developer mode is INTERNAL; in any other mode they
 * return without output.
 */
using UnityEngine;
using Architecture;

namespace PRIRETRO
{
    public class PRIRETROLogger : Architecture.ILogger, ILogHandler
    {
        public void Log(string log)
        {
            if (Env.Developer != DeveloperMode.INTERNAL)
            {
                return;
            }

            Debug.Log(log);
        }

        /// <summary>
        /// Passing the context object lets the Unity console highlight that object when the log
        /// entry is selected.
        /// </summary>
        public void Log(string log, Object context)
        {
            if (Env.Developer != DeveloperMode.INTERNAL)
            {
                return;
            }

            Debug.Log(log, context);
        }

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
        }

        public void LogException(System.Exception exception, Object context)
        {
        }
    }
}
