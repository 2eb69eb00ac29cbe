using CharacterManagement;
using Commands;
using Cysharp.Threading.Tasks;
using Architecture;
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

        /// <summary>
        /// Stores the arguments for a later Execute and returns this so creation, supply and
        /// execution can be chained.
        /// </summary>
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
            // An unknown character is skipped without error, and execution still reports success.
            if (character == null)
            {
                return UniTask.FromResult(true);
            }
            
            // Any mode other than ADD or REMOVE changes nothing. REMOVE ignores the new name.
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
        /// Undo does nothing, so reverting this command leaves the override in place.
        /// </summary>
        protected override void UndoInternal()
        {
        }
    }
}
