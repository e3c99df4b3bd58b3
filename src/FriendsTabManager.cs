/*
 * Friends window tab that lists friends as cloned entries under _entriesRoot. StartConstruct must
 * run first: it resolves the window contract and canvas and wires two triggers that call Refresh.
 * One fires when the canvas opens, and the other fires when the online-only filter changes while
 * the canvas is open. Refresh destroys all current entries and rebuilds them from
 * FriendsHolder.friends. Deleting an entry sends a removal request and removes the entry locally.
 */
using System;
using System.Collections.Generic;
using Battle;
using Red;
using UI.Windows;
using UniRx;
using UnityEngine;

public class FriendsTabManager : TabManager
{
    #region Properties

    [SerializeField] private Transform _entriesRoot;
    [SerializeField] private FriendWindowEntry _friendEntryTemplate;

    private readonly List<FriendWindowEntry> _entries = new List<FriendWindowEntry>();

    private IReadOnlyReactiveProperty<bool> _showOnlyOnlineFriends;
    private CFriendsWindow _contract;
    #endregion


    #region Main_Methods

    public void StartConstruct(RContainer context)
    {
        // The template only serves as a source for clones, so it is hidden and each clone is
        // activated.
        _friendEntryTemplate.gameObject.SetActive(false);
        _contract = context.Resolve<CFriendsWindow>();

        var canvas = context.Resolve<UI.Core.CUICanvas>();

        canvas.OnOpened.Subscribe(_ => Refresh());
        _showOnlyOnlineFriends = _contract.Tab.Select(a => a == FriendTab.TabType.Online).ToReactiveProperty();
        // DistinctUntilChanged keeps a switch between tabs with the same filter value from
        // rebuilding the list, and the Where check skips rebuilds while the window is closed.
        _showOnlyOnlineFriends.DistinctUntilChanged().Where(_ => canvas.IsOpened.Value).Subscribe(_ => Refresh());
    }

    public override void SelectTab(Tab tab)
    {
        base.SelectTab(tab);
        // Writing the tab into the contract changes _showOnlyOnlineFriends, which can trigger
        // Refresh.
        _contract.Tab.Value = (tab as FriendTab).Type;
    }

    public void Refresh()
    {
        foreach (var entry in _entries)
        {
            // Entries already destroyed by OnDeleteClick or Unity compare equal to null and are
            // skipped.
            if (entry != null) Destroy(entry.gameObject);
        }

        _entries.Clear();
        foreach (var entry in FriendsHolder.friends.Values)
        {
            // With the Online tab selected, offline friends get no entry.
            if (_showOnlyOnlineFriends.Value && !entry.online)
                continue;
            var newEntry = Instantiate(_friendEntryTemplate, _entriesRoot);
            _entries.Add(newEntry);
            newEntry.transform.localScale = Vector3.one;
            newEntry.transform.localPosition = Vector3.zero;
            newEntry.gameObject.SetActive(true);
            newEntry.UpdateData(entry);
            newEntry.OnDeleteClick += OnDeleteClick;
        }
    }

    private void OnDeleteClick(FriendWindowEntry entry)
    {
        // Without an authenticated connection the click does nothing, and the entry stays.
        if (!NetworkManager.ConnectedAndAuthed()) return;
        NetworkManager.Instance.SendPacket(new RequestRemoveFriend(entry.PlayerId));
        // The entry is removed at once, without waiting for any server reply.
        Destroy(entry.gameObject);
        _entries.Remove(entry);
    }

    #endregion
}
