/*
 * Saves the character name overrides as pairs of character id and replacement name. On load it
 * replaces the manager's whole override list. Entries whose character can no longer be resolved
 * are dropped during restore.
 */
using System.Collections.Generic;
using System.Linq;
using CharacterManagement;
using Newtonsoft.Json.Linq;
using Serialization;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
    public class NameOverrideSaveHandlerMono : MonoBehaviour, ISavable
    {
        [Inject] private ICharacterManager _characterManager;

        public JToken CaptureAsJToken()
        {
            // No overrides produce an empty object rather than an empty array.
            if (_characterManager.CharacterNameOverrides.Count <= 0)
            {
                return new JObject();
            }


            var list = _characterManager.CharacterNameOverrides.ToList();

            return new JObject(
                new JProperty("characterNameOverrides", new JArray(list.Select(over => new JObject
                {
                    new JProperty("characterId", over._character.GetID()),
                    new JProperty("nameOverride", over.newName),
                })))
            );
        }

        public void RestoreFromJToken(JToken state)
        {
            // An empty object, as written when there were no overrides, returns here before
            // SetAllNameOverrides, so the overrides already in the manager stay unchanged.
            if (state is not JObject || !state.HasValues)
            {
                Debug.Log(GetType().Name + "loaded token is null");
                return;
            }


            List<NameOverride> result = new List<NameOverride>();

            // Each entry is resolved by id, name or alias. An override's new name is null when its
            // key is missing.
            state["characterNameOverrides"].ToList().ForEach((token =>
            {
                var charId = token["characterId"]?.ToObject<string>();
                var charFromSave = _characterManager.GetCharacterDefinedInGameByIdOrNameOrAlias(charId);
                if (charFromSave is not { })
                {
                    return;
                }

                var nameOverride = new NameOverride()
                {
                    _character = charFromSave,
                    newName = token["nameOverride"]?.ToObject<string>()
                };

                result.Add(nameOverride);
            }));    

            _characterManager.SetAllNameOverrides(result);
        }

        public void ResetState()
        {
            _characterManager.SetAllNameOverrides(new List<NameOverride>());
        }
    }
}
