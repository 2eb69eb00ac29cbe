/*
 * Declares a serializable enum with two user reporting platform types, Default and Async.
 */
using BestHTTP;
using Cysharp.Threading.Tasks;
using Debug = UnityEngine.Debug;
using Zenject;
using Architecture;
using System;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace PRIRETRO
{
    [Serializable]
    public enum UserReportingPlatformType
    {
        Default,
        Async
    }
}
