/*
 * Extends the ink-based dialogue manager so that, after the base setup in Initialize, its
 * instruction coordinator also handles the Relation, EndScreen and characterNameOverride verbs.
 * Each ware gets the shared CommandManager. The file also declares the developer mode values.
 */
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
        public override void Initialize()
        {
            base.Initialize();
            InstructionWareCoordinator.AddWare(new RelationInstructionWare(CommandManager));
            InstructionWareCoordinator.AddWare(new EndScreenInstructionhandler(CommandManager));
            InstructionWareCoordinator.AddWare(new NameOverrideWare(CommandManager));
        }
    }

    /// <summary>
    /// OFF, PUBLIC, INTERNAL and DEV_CONSOLE (set from the console) are the developer modes.
    /// </summary>
    public enum DeveloperMode
    {
        OFF, PUBLIC, INTERNAL, DEV_CONSOLE
    }
}
