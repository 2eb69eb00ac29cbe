/*
 * Relation state for one character: its level, whether it has been met, and XP within the current
 * level. AddXp spends incoming XP against each level's requirement, moving up levels until the XP
 * runs out, the cap is reached or a level has no entry. At the cap, the leftover XP is kept if the
 * stock allows it. The total spent goes to LastTotalXpAdded, and Leveled fires once with the final
 * level. Init must provide the stock before AddXp, IsMaxLevel or GetTotalXp is called.
 */
using System;

namespace PRIRETRO
{
	[Serializable] //serializeble for save system
	public class RuntimeRelationData
	{
		public PriretroCharacterLibraryEntry Character;
		public int  Level;
		public bool Meet;
		public int currentLevelXp { get; set; }

		public void Init(RelationLevelStock relationLevelStock)
		{
			this._relationLevelStock = relationLevelStock;
		}

		public void SetXp(int xp)
		{
			currentLevelXp = xp;
		}

		public Action<int> Leveled;

		public void AddXp(int xp)
		{
			if (xp <= 0) return;
			if (IsMaxLevel() && !_relationLevelStock.currentXpCanExceedMaxLevel)
			{
				return;
			}

			LastTotalXpAdded = 0;
			var leveledUp = false;
			var totalXpAdded = 0;
			var xpToAdd = xp;
			// Example with level 1 needing 100, level 2 needing 150 and level 3 needing 200,
			// starting at level 1 with 80 XP and adding 200. The first 20 reach level 2 and leave
			// 180. The next 150 reach level 3 and leave 30, which is stored as currentLevelXp.
			// LastTotalXpAdded becomes 200, and Leveled fires once with 3.
			while (xpToAdd > 0 && !IsMaxLevel())
			{
				var requiredXP = _relationLevelStock.GetRequiredXPAtLevel(Level);
				if (requiredXP == null) break;

				var remainingXp = requiredXP.Value - currentLevelXp;
				if (xpToAdd < remainingXp)
				{
					currentLevelXp += xpToAdd;
					totalXpAdded   += xpToAdd;
					xpToAdd        =  0;
					break;
				}

				totalXpAdded += remainingXp;
				xpToAdd      -= remainingXp;

				//new level stuff
				currentLevelXp = 0;
				Level++;

				leveledUp = true;
			}

			if (IsMaxLevel() && _relationLevelStock.currentXpCanExceedMaxLevel)
			{
				currentLevelXp = currentLevelXp + xpToAdd;
				totalXpAdded += xpToAdd;
			}

			LastTotalXpAdded = totalXpAdded;

			if (leveledUp)
			{
				Leveled?.Invoke(Level);
			}
		}

		RelationLevelStock _relationLevelStock;

		public bool IsMaxLevel()
		{
			return this.Level >= _relationLevelStock.maxLevel;
		}

		public int GetTotalXp()
		{
			int totalXp = 0;
			// Adds the current level's XP to the full requirement of every lower level, counting a
			// missing level as 0. In the example above, 30 + 150 + 100 = 280.
			for (int i = Level; i > 0; i--)
			{
				if (i == Level)
				{
					totalXp += currentLevelXp;
				}
				else
				{
					totalXp += _relationLevelStock.GetRequiredXPAtLevel(i) ?? 0;
				}
			}

			return totalXp;
		}

		public int LastTotalXpAdded;
	}
}
