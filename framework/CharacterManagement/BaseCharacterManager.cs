/*
 * Character lookup and display-name overrides over an injected character stock. Lookups ignore
 * case. Overrides are kept in a list and, after every change, written onto the stock entries,
 * whose GetName then returns the overridden name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace CharacterManagement
{
    public interface ICharacterManager
    {
        IReadOnlyList<NameOverride> CharacterNameOverrides { get; }
        ICharacter GetCharacterDefinedInGameByIdOrNameOrAlias(string idOrNameOrAlias);
        void AddNameOverride(ICharacter character, string newName);
        void RemoveNameOverride(ICharacter character);
        void SetAllNameOverrides(List<NameOverride> overrides);
    }

    public class BaseCharacterManager : ICharacterManager
    {
        [Inject] private ICharacterStock<CharacterStockEntry> _stock;

        private readonly List<NameOverride> _overrides = new();

        public IReadOnlyList<NameOverride> CharacterNameOverrides => _overrides;

        /// <summary>
        /// With no stock bound, lookups return null and overrides stay only in the list.
        /// </summary>
        private IEnumerable<CharacterStockEntry> Entries => _stock?.Entries ?? Enumerable.Empty<CharacterStockEntry>();

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public ICharacter GetCharacterDefinedInGameByIdOrNameOrAlias(string idOrNameOrAlias)
        {
            if (string.IsNullOrEmpty(idOrNameOrAlias)) return null;
            // The key is trimmed, then tried as an id, then as a stored or overridden name, then
            // as an alias, with each pass over all entries. Example: " hero " finds an entry with
            // id "Hero" before one whose alias is "hero".
            var key = idOrNameOrAlias.Trim();
            return Entries.FirstOrDefault(e => Same(e.id, key))
                ?? Entries.FirstOrDefault(e => Same(e.name, key) || Same(e.GetName(), key))
                ?? Entries.FirstOrDefault(e => e.aliases != null && e.aliases.Any(a => Same(a, key)));
        }

        public void AddNameOverride(ICharacter character, string newName)
        {
            // One override per character ID, compared ignoring case; a new override replaces the
            // old one.
            _overrides.RemoveAll(o => Same(o._character?.GetID(), character.GetID()));
            _overrides.Add(new NameOverride { _character = character, newName = newName });
            Apply();
        }

        public void RemoveNameOverride(ICharacter character)
        {
            _overrides.RemoveAll(o => Same(o._character?.GetID(), character.GetID()));
            Apply();
        }

        public void SetAllNameOverrides(List<NameOverride> overrides)
        {
            _overrides.Clear();
            // Null items and overrides without a character are skipped. Duplicates are kept, and
            // in Apply the later one wins.
            _overrides.AddRange(overrides.Where(o => o?._character != null));
            Apply();
        }

        // Overrides live on the stock entries so that GetName honours them wherever a character is shown.
        private void Apply()
        {
            // Clearing first lets removed overrides take effect. Overrides on other ICharacter
            // types stay in the list but change no entry.
            foreach (var entry in Entries) entry.nameOverride = null;
            foreach (var o in _overrides)
                if (o._character is CharacterStockEntry entry) entry.nameOverride = o.newName;
        }
    }
}
