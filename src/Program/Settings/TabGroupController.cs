/*
 * Coordinates a fixed list of TabButtonControllers with an ITabContainer that shows the content.
 * SetTabContainer binds the container once and, by default, selects the first tab. OnTabSelected
 * awaits the container's DidSelectTab before updating every tab's look. Index lookups count only
 * tabs whose GameObject is active, so an index means a position among the visible tabs.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using SODefinitions.Themes;
using Event;
using Program.TabSoftware;

namespace Program.Settings
{
    public class TabGroupController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private Image tabBottomBorder;
        [SerializeField] private List<TabButtonController> tabs;

        private TabButtonController selectedTab;
        private ThemeHandler themeHandler;

        private ITabContainer tabContainer;
        
        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }

        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public async UniTask SetTabContainer(ITabContainer container, bool setTabSelected = true)
        {
            // Only the first container is bound; later calls return without changing anything or
            // selecting a tab.
            if (tabContainer != null)
            {
                return;
            }

            tabContainer = container;

            if (setTabSelected)
            {
                // Selects the first tab in the list even if it is inactive, and throws if the list
                // is empty.
                await OnTabSelected(tabs.First());
            }
        }
        
        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(SODefinitions.Themes.DETheme deTheme)
        {
            tabBottomBorder.color = deTheme.SecondaryInactive;
        }

        public async UniTask OnTabSelected(TabButtonController tab)
        {
            selectedTab = tab;
            // Requires SetTabContainer to have run first; the content switch finishes before the
            // tab visuals change.
            await tabContainer.DidSelectTab(tab);

            foreach (var eachTab in tabs)
            {
                // Every tab is updated, so exactly the chosen one shows as selected.
                eachTab.SetSelected(eachTab == selectedTab);
            }
        }

        public async UniTask OnTabSelected(int index)
        {
            var indexTab = GetTabFromIndex(index);
            if (indexTab)
            {
                await OnTabSelected(indexTab);
            }
        }

        /// <summary>
        /// Example: tabs A (active), B (inactive), C (active) gives C index 1. An inactive tab, or
        /// one not in the list, returns -1.
        /// </summary>
        public int GetActiveIndexOfTab(TabButtonController tab)
        {
            var i = 0;
            foreach (var someTab in tabs)
            {
                if (someTab.gameObject.activeSelf)
                {
                    if (someTab == tab)
                    {
                        return i;
                    }

                    ++i;
                }
            }

            return -1;
        }

        public TabButtonController GetTabFromIndex(int index)
        {
            var activeTabs = tabs.Where(tab => tab.gameObject.activeSelf).ToList();
            // Out-of-range check. Example: with two active tabs, index 2 gives 1 < 2 and returns
            // null, which OnTabSelected(int) treats as a no-op.
            if (activeTabs.Count() - 1 < index)
            {
                return null;
            }

            return activeTabs[index];
        }
    }
}
