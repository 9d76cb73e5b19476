using Cysharp.Threading.Tasks;
using Program.Settings;

namespace Program.TabSoftware
{
    /// <summary>
    /// Controller(s) that implement this interface will have TabController as a dependency
    /// </summary>
    public interface ITabContainer
    {
        /// <summary>
        /// Selection handling is async, so callers can await it before continuing.
        /// </summary>
        public UniTask DidSelectTab(TabButtonController selectedTab);
    }
}
