/*
 * Turns a parsed characterNameOverride instruction into a NameOverrideCommand and executes it
 * straight away.
 */
using Architecture;
using Commands;
using UnityEngine;

namespace PRIRETRO
{
    public class NameOverrideWare : Dialogue.InstructionWareBase
    {
        public NameOverrideWare(CommandManager commandManager) : base(commandManager)
        {
        }

        public override System.Type GetVerbHandlingType()
        {
            return typeof(NameOverrideVerbOption);
        }

        public override void Run(object typeVerb, string tag)
        {
            var verbOption = (typeVerb as NameOverrideVerbOption);
            // Underscores stand for spaces in the new name, so "Old_Man" becomes "Old Man".
            if (verbOption.NewName != null)
            {
                verbOption.NewName = verbOption.NewName.Replace("_", " ");
            }
            // Only a mode matching "ADD" adds an override. Any other value, such as "REMOVE" or
            // "clear", selects REMOVE.
            var mode = verbOption.Mode.EqualsEx("ADD") ? 
                NameOverrideMode.ADD : NameOverrideMode.REMOVE;
            
            Command
                .Create<NameOverrideCommand>()
                .Supply(verbOption.Id, verbOption.NewName, mode)
                .Execute(true);
        }
    }
}
