/*
 * Marks a character as met and/or adds XP to its relation, as an undoable command. Supply stores
 * the character reference and amounts before Execute. ExecuteInternal snapshots the resolved
 * relation's level, level XP and met state and then calls the relations manager, and UndoInternal
 * writes that snapshot back.
 */
using CharacterManagement;
using Commands;
using Cysharp.Threading.Tasks;
using Zenject;

namespace PRIRETRO
{
    public class RelationUpdateCommand : Command
    {
        [Inject] RelationsManager _relationsManager;
        [Inject] ICharacterManager _characterManager;
        private RuntimeRelationData _relation;
        private int _level, _levelXp;
        private bool _met;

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
            // The relation as it was, for undo.
            var character = _characterManager.GetCharacterDefinedInGameByIdOrNameOrAlias(_characterNaming);
            _relation = character == null ? null : _relationsManager.GetOrInitRelationByCharacter(character);
            if (_relation != null) (_level, _levelXp, _met) = (_relation.Level, _relation.currentLevelXp, _relation.Meet);

            // Meeting and adding XP are independent, so one instruction can do both.
            if (_meet)
            {
                _relationsManager.MeetCharacter(_characterNaming);
            }

            // Only positive XP is added. For example, -x 0 or -x -5 leaves XP untouched.
            if (_xp > 0)
            {
                _relationsManager.AddXp(_characterNaming, _xp);
            }
            
            return UniTask.FromResult(true);
        }

        /// <summary>
        /// Undo puts back the level, XP and meeting the relation had before.
        /// </summary>
        protected override void UndoInternal()
        {
            if (_relation != null) (_relation.Level, _relation.currentLevelXp, _relation.Meet) = (_level, _levelXp, _met);
        }
    }
}
