/*
 * Character data: a serializable entry with id, name, aliases and description, a ScriptableObject
 * stock of entries, and the override record used to rename a character.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CharacterManagement
{
    public interface ICharacter
    {
        string GetID();
        string GetName();
    }

    [Serializable]
    public class CharacterStockEntry : ICharacter
    {
        public string id;
        public string name;
        public List<string> aliases = new();
        public string description;

        /// <summary>
        /// Set by BaseCharacterManager; when it is null or empty, GetName falls back to name.
        /// </summary>
        internal string nameOverride;

        public string GetID() => id;
        public string GetName() => string.IsNullOrEmpty(nameOverride) ? name : nameOverride;
        public string GetDescription() => description;
    }

    /// <summary>
    /// Covariant in T, so a stock of a derived entry type can be injected where
    /// BaseCharacterManager expects CharacterStockEntry.
    /// </summary>
    public interface ICharacterStock<out T> where T : CharacterStockEntry
    {
        IEnumerable<T> Entries { get; }
    }

    public class CharacterStock<T> : ScriptableObject, ICharacterStock<T> where T : CharacterStockEntry
    {
        public List<T> entries = new();

        public IEnumerable<T> Entries => entries;
    }

    public class NameOverride
    {
        public ICharacter _character;
        public string newName;
    }
}
