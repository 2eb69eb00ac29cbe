/*
 * Lets a dialogue instruction open the end screen. The handler reports EndScreenVerbOption as the
 * verb type it handles, and Run finds the EndScreenUI in the scene and opens its ViewMono with
 * animation.
 */
using System;
using Commands;
using Dialogue;
using UnityEngine;

namespace PRIRETRO
{
    public class EndScreenInstructionhandler : InstructionWareBase
    {
        public EndScreenInstructionhandler(CommandManager commandManager) : base(commandManager)
        {
        }

        public override Type GetVerbHandlingType()
        {
            return typeof(EndScreenVerbOption);
        }

        public override void Run(object typeVerb, string tag)
        {
            EndScreenUI endScreenUI = GameObject.FindObjectOfType<EndScreenUI>();
            // With no EndScreenUI in the scene, the instruction is ignored.
            if (endScreenUI == null)
            {
                return;
            }
            endScreenUI.GetComponent<Architecture.ViewMono>().OpenWithAnimation();   
        }
    }

    [CommandLine.Verb("EndScreen")]
    public class EndScreenVerbOption
    {
        [CommandLine.Option('t', "text")]
        public string Text { get; set; }
    }
}
