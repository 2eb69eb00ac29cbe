/*
 * Serializable record of a character id, a level and the XP within that level.
 */
using System;

namespace PRIRETRO
{
	[Serializable]
	public class RelationSaveData
	{
		public string characterId;
		public int    level;
		public int    currentXp;

	}
}
