/*
 * ScriptableObject table that maps each relation level to the XP needed to finish it. maxLevel
 * caps leveling, and currentXpCanExceedMaxLevel lets XP keep building at the cap.
 */
using System;
using System.Linq;
using Architecture;
using JetBrains.Annotations;
using UnityEngine;

namespace PRIRETRO
{
	[Serializable]
	[CreateAssetMenu(fileName = "RelationLevelStock", menuName = "SO/Stock/RelationLevelStock")]
	public class RelationLevelStock : StockBase<RelationLevelStockEntry>
	{
		public int  maxLevel;
		public bool currentXpCanExceedMaxLevel;

		/// <summary>
		/// Returns the first entry whose level matches. With no match, FirstOrDefault gives a
		/// default pair whose Value is null, so the result is null.
		/// </summary>
		[CanBeNull]
		public int? GetRequiredXPAtLevel(int level) =>
			entriesRuntimeDictionary.FirstOrDefault(e => e.Value.level == level).Value?.xpRequiredAtThisLevel;
	}

	[Serializable]
	public class RelationLevelStockEntry : StockEntryBase
	{
		public int level;
		public int xpRequiredAtThisLevel;
	}
}
