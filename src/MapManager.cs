/*
 * Keeps the list of place IDs the player has unlocked, stored in upper case with no duplicates,
 * and answers whether a place is unlocked regardless of case. Travel requests check a global
 * travel gate and then the unlock list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Architecture;
using Architecture.Result;
using Cysharp.Threading.Tasks;
using Dialogue;
using Zenject;

namespace PRIRETRO
{
    public class MapManager : IInitializable
    {
        private List<string>   _unlockedPlaces;
        public  List<string>   UnlockedPlaces
        {
            // The list is created the first time it is read and starts with "TOWN_ENTRY", so it is
            // never empty until someone removes that entry.
            get => _unlockedPlaces ??= new List<string>{"TOWN_ENTRY"};
            private set => _unlockedPlaces = value;
        } 
        [Inject] private InkManager  _inkManager;
        [Inject] private GameManager _gameManager;

        public void Initialize()
        {
        }

        public void UnlockPlaceByName(string placeId)
        {
            // Names are stored in upper case, so "town_entry" and "Town_Entry" are the same entry.
            // A null placeId throws at this call.
            placeId = placeId.ToUpperInvariant();
            if (!UnlockedPlaces.Contains(placeId))
            {
                UnlockedPlaces.Add(placeId);
            }
        }

        public bool IsPlaceUnlocked(string placeId)
        {
            // Matching ignores case, so a query for "town_entry" finds the stored "TOWN_ENTRY".
            return UnlockedPlaces.Any(e => e.Equals(placeId, StringComparison.OrdinalIgnoreCase));
        }
        

        public Result CanTravelGlobal()
        {
            // Returns an ErrorResult on every call, so TryTravelToPlace always stops at its first
            // check.
            return new ErrorResult("In next update!");
        }

        public void TryTravelToPlace(string placeId)
        {
            placeId = placeId.ToUpperInvariant();
            if (CanTravelGlobal().Failure)
            {
                return;
            }

            if (!IsPlaceUnlocked(placeId))
            {
                return;
            }
        }
    }
}
