/*
 * Handles the Relation dialogue verb. Run casts the parsed options to RelationVerbOption and
 * passes the id, meet flag and XP amount to a new RelationUpdateCommand, which it executes at
 * once.
 */
using Commands;

namespace PRIRETRO
{
    public class RelationInstructionWare : Dialogue.InstructionWareBase
    {
        public RelationInstructionWare(CommandManager commandManager) : base(commandManager)
        {
        }

        public override System.Type GetVerbHandlingType()
        {
            return typeof(RelationVerbOption);
        }

        public override void Run(object typeVerb, string tag)
        {
            var verbOption = (typeVerb as RelationVerbOption);
            Command
                .Create<RelationUpdateCommand>()
                .Supply(verbOption.Id, verbOption.Meet, verbOption.XP)
                .Execute(true);
        }
    }
}
