using System.Diagnostics;
using Architecture;
using CommandLine;
using Commands;
using Cysharp.Threading.Tasks;
using Debug = UnityEngine.Debug;
using Dialogue;
using Ink.Runtime;
using Questing;
using UnityEngine;
using UnityEngine.PlayerLoop;
using Zenject;

namespace PRIRETRO
{
    public class PRIRETRODialogueManager : InkBasedDialogueManager
    {
        /// <summary>
        /// Base initialization must run first so the coordinator exists before these wares
        /// register. Each ware handles the verb type it reports.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            InstructionWareCoordinator.AddWare(new RelationInstructionWare(CommandManager));
            InstructionWareCoordinator.AddWare(new EndScreenInstructionhandler(CommandManager));
            InstructionWareCoordinator.AddWare(new NameOverrideWare(CommandManager));
        }
    }

    /// <summary>
    /// OFF, PUBLIC and INTERNAL are the only developer modes.
    /// </summary>
    public enum DeveloperMode
    {
        OFF, PUBLIC, INTERNAL
    }
}
