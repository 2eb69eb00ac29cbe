/*
 * Keeps one runtime relation record for each character and announces every change through
 * RelationUpdated. MeetCharacter and AddXp find a relation by case-insensitive character ID,
 * create it on demand, and then pass it to UpdateRelation. UpdateRelation adds the relation to a
 * per-frame list and raises the event with a source tag. Tick empties the per-frame lists every
 * frame, so they hold only the changes since the last tick. SetAllRelations replaces the whole
 * list and raises one update for each entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Architecture;
using CharacterManagement;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
	/// <summary>
	/// Event payload. The shown code uses "Meet" and "XP" as sources, and SetAllRelations passes
	/// whatever source its caller gives.
	/// </summary>
	public class RelationUpdate
	{
		public RuntimeRelationData RuntimeRelationData;
		public string              source;
	}

	public class RelationsManager : IInitializable, ITickable
	{
		[Inject] private RelationLevelStock     _relationLevelStock;
		[Inject] private ICharacterManager      _characterManager;

		/// <summary>
		/// Null until Initialize runs, so no other member may be used before it.
		/// </summary>
		public List<RuntimeRelationData>       Relations;
		public List<ICharacter>                ThisFrameMeetCharacters;
		public List<RuntimeRelationData>       ThisFrameUpdatedRelations;
		/// <summary>
		/// A plain delegate field rather than an event, so code outside the class can invoke it or
		/// replace it as well as subscribe.
		/// </summary>
		public Action<RelationUpdate>          RelationUpdated;
		public Action<RuntimeRelationData>     MeetRelation;

		public void Initialize()
		{
			Relations = new List<RuntimeRelationData>();

			ThisFrameMeetCharacters    = new List<ICharacter>();
			ThisFrameUpdatedRelations = new List<RuntimeRelationData>();
		}

		public void Tick()
		{
			ThisFrameMeetCharacters.Clear();
			ThisFrameUpdatedRelations.Clear();
		}

		public void MeetCharacter(string characterNameOrIdOrAlias)
		{
			// The lookup may return null, in which case the overload below logs an error and
			// returns.
			MeetCharacter(_characterManager.GetCharacterDefinedInGameByIdOrNameOrAlias(characterNameOrIdOrAlias));
		}

		/// <summary>
		/// The first meeting creates the relation if missing, records the character for this frame and raises
		/// RelationUpdated with source "Meet". Meeting an already met relation only sets Meet and
		/// raises no event.
		/// </summary>
		public void MeetCharacter(ICharacter character)
		{
			if (character == null)
			{
				Debug.LogError("Cannot meet non existing character ");
				return;
			}

			var relation = GetRelationByCharacter(character);
			var alreadyMet = false;

			if (relation != null)
			{
				alreadyMet = relation.Meet;
			}
			else
			{
				// Reaching this line means the case-insensitive Find failed, so the exact-ID
				// duplicate check cannot fire and the new relation is not null.
				relation = InitializeRelationData(character);
			}

			relation.Meet = true;
			if (!alreadyMet)
			{
				ThisFrameMeetCharacters.Add(character);
				UpdateRelation(relation, "Meet");
			}
		}

		void UpdateRelation(RuntimeRelationData relationData, string sourceOfUpdate = "")
		{
			// The relation is added before the event fires, so handlers already see it in
			// ThisFrameUpdatedRelations.
			ThisFrameUpdatedRelations.Add(relationData);
			RelationUpdated?.Invoke(new RelationUpdate()
			                        {
				                        source              = sourceOfUpdate,
				                        RuntimeRelationData = relationData
			                        });
		}

		RuntimeRelationData InitializeRelationData(ICharacter character)
		{
			// The duplicate check compares IDs exactly, which is stricter than the
			// case-insensitive match used by the lookups.
			if (character == null || Relations.Any(r=>r.Character.GetID() == character.GetID()))
			{
				Debug.LogError("Cannot innit empty or already initialized character");
				return null;
			} //no CharacterLibrary entry or already initialized
			
			
			
			
			// New relations start at level 1 with zero XP and not met; the cast assumes every
			// character passed in is a PriretroCharacterLibraryEntry.
			var relationData = new RuntimeRelationData()
			                   {
				                   Character = (PriretroCharacterLibraryEntry)character,
				                   Level     = 1,
				                   Meet      = false,
				                   LastTotalXpAdded = 0
			                   };
			// Init supplies the level stock that AddXp and IsMaxLevel read.
			relationData.Init(_relationLevelStock);
			Relations.Add(relationData);
			return relationData;
		}

		public void AddXp(string characterIdOrNameOrAlias, int xp)
		{
			AddXp(_characterManager.GetCharacterDefinedInGameByIdOrNameOrAlias(characterIdOrNameOrAlias), xp);
		}

		/// <summary>
		/// Adding XP creates the relation if it is missing but does not mark it met; raises
		/// RelationUpdated with source "XP".
		/// </summary>
		public void AddXp(ICharacter character, int xp)
		{
			// A null character gives null from both lookup and init: InitializeRelationData logs
			// an error, and this method logs a second one.
			var relationData = GetOrInitRelationByCharacter(character);
			if (relationData == null)
			{
				Debug.LogError("not found character in runtime relation database");
				return;
			}

			relationData.AddXp(xp);
			// The event is raised even when AddXp added nothing, for example when xp is 0 or the
			// level is capped.
			UpdateRelation(relationData, "XP");
		}

		[CanBeNull]
		public RuntimeRelationData GetOrInitRelationByCharacter(ICharacter character)
		{
			return GetRelationByCharacter(character) ?? InitializeRelationData(character);
		}

		[CanBeNull]
		public RuntimeRelationData GetRelationByCharacter(ICharacter character)
		{
			if(character == null) return null;
			// OrdinalIgnoreCase makes IDs such as "abc" and "ABC" refer to the same relation.
			return Relations.Find(e => string.Equals(e.Character.GetID(), character.GetID(),
			                                         StringComparison.
				                                         OrdinalIgnoreCase));
		}

		public List<RuntimeRelationData> GetAllRelations()
		{
			return Relations;
		}

		public void SetAllRelations(List<RuntimeRelationData> relationDatas, string sourceOfUpdate = "")
		{
			// The caller's list object itself becomes Relations. Each entry is re-given the level
			// stock and raises one update, and a null list throws in the foreach.
			Relations = relationDatas;
			foreach (var relationData in Relations)
			{
				relationData.Init(_relationLevelStock);
				UpdateRelation(relationData, sourceOfUpdate);
			}
		}
	}
}
