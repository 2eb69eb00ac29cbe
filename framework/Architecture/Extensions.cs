/*
 * Extension helpers for cancellation token sources, null and empty checks, destroying children and
 * rich-text sprite tags. The token helpers either cancel an old source and hand back a new one, or
 * build a source linked to the given tokens, which is cancelled when any of those tokens is.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Architecture
{
    public static class TaskEx
    {
        // Cancels the old source (if any) and returns a fresh one.
        public static CancellationTokenSource RefreshEx(this CancellationTokenSource cts)
        {
            cts?.Cancel();
            return new CancellationTokenSource();
        }

        /// <summary>
        /// When cts is given, its token comes first in the linked set. With neither cts nor tokens,
        /// the result is a plain unlinked source.
        /// </summary>
        public static CancellationTokenSource LinkWithEx(this CancellationTokenSource cts, params CancellationToken[] tokens) =>
            Link(cts == null ? tokens : tokens.Prepend(cts.Token).ToArray());

        /// <summary>
        /// Unlike LinkWithEx, the old source is cancelled and its token is not linked into the new
        /// one.
        /// </summary>
        public static CancellationTokenSource RefreshAndLinkWithEx(this CancellationTokenSource cts, params CancellationToken[] tokens)
        {
            cts?.Cancel();
            return Link(tokens);
        }

        /// <summary>
        /// The new source is also cancelled when the MonoBehaviour is destroyed.
        /// </summary>
        public static CancellationTokenSource LinkMonoTokenWithEx(this MonoBehaviour mono, params CancellationToken[] tokens) =>
            Link(tokens.Prepend(mono.GetCancellationTokenOnDestroy()).ToArray());

        public static bool IsNullOrCanceled(this CancellationTokenSource cts) => cts == null || cts.IsCancellationRequested;

        /// <summary>
        /// A default token is never cancelled, so it gives false here.
        /// </summary>
        public static bool IsNullOrCanceled(this CancellationToken token) => token.IsCancellationRequested;

        static CancellationTokenSource Link(CancellationToken[] tokens) =>
            tokens.Length == 0 ? new CancellationTokenSource() : CancellationTokenSource.CreateLinkedTokenSource(tokens);
    }

    public static class CommonEx
    {
        /// <summary>
        /// Uses Unity's overloaded equality, so a destroyed object also counts as null.
        /// </summary>
        public static bool IsNull(this Object o) => o == null;

        public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        public static bool EqualsEx(this string a, string b) => string.Equals(a, b);

        public static void DestroyChildren(this Transform t)
        {
            for (var i = t.childCount - 1; i >= 0; i--)
                Object.Destroy(t.GetChild(i).gameObject);
        }

        /// <summary>
        /// Example: "coin" becomes &lt;sprite name="coin"&gt;.
        /// </summary>
        public static string WrapInSpriteNameTag(this string s) => "<sprite name=\"" + s + "\">";
    }

    public static class ExplorerEx
    {
        public static void OpenInExplorer(string path) => Application.OpenURL("file://" + path);
    }
}
