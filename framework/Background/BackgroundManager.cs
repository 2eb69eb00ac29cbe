/*
 * Routes a background change to a place: the one given in the arguments, or else the place named
 * by the injected default name.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace Background
{
    public class BackgroundManager
    {
        [Inject(Id = "DefaultLastUsedBGPlaceName")] private string _defaultPlaceName;

        public bool DefaultLoop { get; set; } = true;

        /// <summary>
        /// Exact, case-sensitive match on PlaceName over active BackgroundControllerMono objects;
        /// null when none matches.
        /// </summary>
        public BackgroundControllerMono FindPlace(string placeName) =>
            Object.FindObjectsOfType<BackgroundControllerMono>().FirstOrDefault(p => p.PlaceName == placeName);

        public void ChangeBackground(ChangeBackgroundArgs args)
        {
            var place = args.Place != null ? args.Place : FindPlace(_defaultPlaceName);
            if (place == null)
            {
                Debug.LogWarning($"No background place for \"{args.BgId}\"");
                return;
            }
            // The change, including any delay, is started without being awaited.
            place.ChangeAsync(args).Forget();
        }
    }
}
