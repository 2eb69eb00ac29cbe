using Commands;
using Cysharp.Threading.Tasks;
using Zenject;

namespace PRIRETRO
{
    public class RelationUpdateCommand : Command
    {
        [Inject] RelationsManager _relationsManager;

        string _characterNaming;
        private bool _meet;
        private int _xp;
        public Command Supply(string characterIdOrNameOrAlias, bool meet, int xp)
        {
            _characterNaming = characterIdOrNameOrAlias;
            _meet = meet;
            _xp = xp;

            return this;
        }
        protected override UniTask<bool> ExecuteInternal()
        {
            // Meeting happens before XP is added, so a single tag can both introduce a character
            // and grant XP.
            if (_meet)
            {
                _relationsManager.MeetCharacter(_characterNaming);
            }

            // Zero or negative XP is ignored, so relations can only grow through this command.
            if (_xp > 0)
            {
                _relationsManager.AddXp(_characterNaming, _xp);
            }
            
            return UniTask.FromResult(true);
        }

        /// <summary>
        /// Undo does nothing; relation changes are not rolled back.
        /// </summary>
        protected override void UndoInternal()
        {
        }
    }
}
