/*
 * Adds or removes a character's display-name override as an undoable command. Supply stores the
 * character's id, name or alias, the new name and the mode, and must be called before Execute.
 * ExecuteInternal resolves the character, records its current override and then applies the
 * change, and UndoInternal relies on that record.
 */
using CharacterManagement;
using Commands;
using Cysharp.Threading.Tasks;
using Architecture;
using System.Linq;
using Zenject;

namespace PRIRETRO
{
    public enum NameOverrideMode{ADD, REMOVE}

    public class NameOverrideCommand : Command
    {
        [Inject] private ICharacterManager _characterManager;
        
        private string _newNameOverride;
        private NameOverrideMode _mode;
        private string _characterNaming;
        private ICharacter _character;
        private string _previousName;

        public Command Supply(string characterIdOrNameOrAlias, string newNameOverride, NameOverrideMode mode)
        {
            _newNameOverride = newNameOverride;
            _mode = mode;
            _characterNaming = characterIdOrNameOrAlias;
            return this;
        }
        
        protected override UniTask<bool> ExecuteInternal()
        {
            var character = _characterManager.GetCharacterDefinedInGameByIdOrNameOrAlias(_characterNaming);
            // An unknown character is skipped but still reports true, and _character stays unset,
            // so undo does nothing.
            if (character == null)
            {
                return UniTask.FromResult(true);
            }
            _character = character;
            // Records the override already set for this character, matched by GetID, or null if
            // there is none. For example, if "Ghost" is in place, then adding "Stranger" and
            // undoing restores "Ghost".
            _previousName = _characterManager.CharacterNameOverrides.FirstOrDefault(o => o._character?.GetID() == character.GetID())?.newName;
            
            if (_mode == NameOverrideMode.ADD)
            {
                _characterManager.AddNameOverride(character, _newNameOverride);
            }
            else if(_mode == NameOverrideMode.REMOVE)
            {
                _characterManager.RemoveNameOverride(character);
            }
            
            return UniTask.FromResult(true);
        }

        /// <summary>
        /// Undo puts back the override the character had before (none: removed).
        /// </summary>
        protected override void UndoInternal()
        {
            if (_previousName != null) _characterManager.AddNameOverride(_character, _previousName);
            else if (_character != null) _characterManager.RemoveNameOverride(_character);
        }
    }
}
