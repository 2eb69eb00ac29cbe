/*
 * Compares version strings with the running app's version using System.Version.
 * IsVersionUpToDateAsync fetches the remote PRIRETRO json through Web. It returns true only when
 * that version parses and is not newer than the app's; a missing record, an empty or unparsable
 * version, or any exception gives false.
 */
using System;
using System.Threading;
using Architecture;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace PRIRETRO
{
    public class Versioner
    {
        public static async UniTask<bool> IsVersionUpToDateAsync(CancellationToken token)
        {
            PRIRETROJson latestVersion;
            try
            {
                latestVersion = await Web.GetPRIRETROJson(token);

                if (latestVersion == null || string.IsNullOrEmpty(latestVersion.version))
                {
                    return false;
                }

                // is true maps a null result from an unparsable version to false.
                return IsAppOrLowerVersion(latestVersion.version) is true;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                return false;
            }
        }


        [CanBeNull]
        public static bool? IsAppOrLowerVersion(string checkingVersionText)
        {
            if (!Version.TryParse(checkingVersionText, out var checkingVersion))
            {
                return null;
            }

            if (!Version.TryParse(
                    Device.Application.version,
                    out var versionFromText))
            {
                return null;
            }

            // System.Version compares component by component: remote 1.2.0 against app 1.3 gives
            // true, while remote 1.2.0 against app 1.2 gives false, because a missing build number
            // counts as lower than 0.
            return checkingVersion <= versionFromText;
        }

        [CanBeNull]
        public bool? IsAppVersion(string checkingVersionText)
        {
            if (!Version.TryParse(checkingVersionText, out var checkingVersion))
            {
                return null;
            }

            if (!Version.TryParse(
                    Device.Application.version,
                    out var versionFromText))
            {
                return null;
            }

            // The component counts must match as well: 1.2 and 1.2.0 are not equal.
            return versionFromText == checkingVersion;
        }

        private static async UniTask<string> GetTextAsync(string _URL)
        {
            using UnityWebRequest webRequest = UnityWebRequest.Get(_URL);
            await webRequest.SendWebRequest(); //this does the work
            // The body text is returned without checking the request result.
            return webRequest.downloadHandler.text;
        }
    }
}
