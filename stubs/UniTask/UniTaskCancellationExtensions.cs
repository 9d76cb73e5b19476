// Stand-in for UniTask's GetCancellationTokenOnDestroy: a token cancelled once the MonoBehaviour is destroyed.
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskCancellationExtensions
    {
        private static readonly ConditionalWeakTable<MonoBehaviour, CancellationTokenSource> sources =
            new ConditionalWeakTable<MonoBehaviour, CancellationTokenSource>();

        /// <summary>Destruction is noticed at the start of the next frame (before pending waits are stepped).</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this MonoBehaviour monoBehaviour)
        {
            if (monoBehaviour == null) return new CancellationToken(true);
            if (sources.TryGetValue(monoBehaviour, out var source)) return source.Token;
            source = new CancellationTokenSource();
            sources.Add(monoBehaviour, source);
            UniTaskLoop.Add(PlayerLoopTiming.Update, () =>
            {
                if (monoBehaviour != null) return true;
                source.Cancel();
                return false;
            });
            return source.Token;
        }
    }
}
