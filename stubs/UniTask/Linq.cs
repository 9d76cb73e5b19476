// Stand-in for UniTask's Linq namespace: the project only imports it.
namespace Cysharp.Threading.Tasks.Linq
{
    public static class UniTaskAsyncEnumerable { }
}
