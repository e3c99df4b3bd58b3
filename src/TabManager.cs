/*
 * At Awake, collects every Tab under TabsRoot, including inactive ones, gives each tab this
 * manager and selects only DefaultTab. SelectTab deselects the current tab before selecting the
 * new one, and translations refresh on enable for active tabs only.
 */
using System.Collections.Generic;
using MiriZa.SDK.Localization;
using UnityEngine;

public class TabManager : TranslatableBehaviour
{
    public GameObject TabsRoot;

    public Tab DefaultTab;

    [HideInInspector]
    public Tab SelectedTab;

    protected List<Tab> tabs = new List<Tab>();

    protected virtual void Awake()
    {
        // SelectTab calls Select(false) on SelectedTab, so it must already hold a tab before the
        // first switch.
        SelectedTab = DefaultTab; // to prevent initial state side-effect
        Tab[] tabs = TabsRoot.GetComponentsInChildren<Tab>(true);

        foreach (var tab in tabs)
        {
            tab.SetTabManager(this);
            this.tabs.Add(tab);

            // Set initial states
            tab.Select(tab == DefaultTab);
        }
    }

    public override void RefreshTranslation()
    {
        foreach (var tab in tabs)
        {
            if(!tab.gameObject.activeSelf)
                continue;
            
            tab.RefreshTranslation();
        }
    }

    public virtual void SelectTab(Tab tab)
    {
        // Deselecting first keeps exactly one tab selected; selecting the current tab again
        // deselects and reselects it.
        SelectedTab.Select(false);
        SelectedTab = tab;
        tab.Select(true);
    }

    public void DeselectAllTabs()
    {
        foreach (var tab in tabs)
            tab.Select(false);
    }
    void OnEnable()
    {
        RefreshTranslation();
    }
}
