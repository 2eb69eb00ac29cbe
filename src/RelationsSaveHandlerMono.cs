/*
 * Saves each character relation as character id, level, current level XP and met flag. On load it
 * replaces the manager's full relation list with the saved one, and ResetState replaces it with an
 * empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Serialization;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
    public class RelationsSaveHandlerMono : MonoBehaviour, ISavable
    {
        [Inject] private RelationsManager _relationsManager;
        [Inject] private CharacterManagement.ICharacterManager _characterManager;
        
        public JToken CaptureAsJToken()
        {
            return new JObject(
                new JProperty("relations", new JArray(_relationsManager.GetAllRelations().Select(
                    rel => new JObject
                    {
                        new JProperty("characterId", rel.Character.GetID()),
                        new JProperty("level", rel.Level),
                        new JProperty("currentXp", rel.currentLevelXp),
                        new JProperty("meet", rel.Meet)
                    }
                )))
            );
        }
        
        public void RestoreFromJToken(JToken state)
        {
            if (state is not JObject)
            {
                Debug.Log(GetType().Name + "loaded token is null");
                return;
            }
            
            // The character is resolved by id, name or alias, and an unresolved id leaves
            // Character null. The other three values are converted directly from their keys.
            List<RuntimeRelationData> relations = new(
                state["relations"].Select(p => new RuntimeRelationData
                {
                    Character = GetCharById(p["characterId"]?.ToObject<string>()),
                    Level = p["level"].ToObject<int>(),
                    currentLevelXp = p["currentXp"].ToObject<int>(),
                    Meet = p["meet"].ToObject<bool>()
                })
            );
             
            _relationsManager.SetAllRelations(relations, "SAVE");
        }

        public void ResetState()
        {
            _relationsManager.SetAllRelations(new List<RuntimeRelationData>(), "Reset");
        }
        
        private PriretroCharacterLibraryEntry GetCharById(string id)
        {
            // This is an explicit cast, so a character of another type throws
            // InvalidCastException, while a null result passes through as null.
            return (PriretroCharacterLibraryEntry)_characterManager.GetCharacterDefinedInGameByIdOrNameOrAlias(id);
        }
    }
}
