/*
 * Derives which scoreboard to show from the network room type. TeamsActive is true only in Team
 * rooms, and LeaderboardActive in every other type except None. So at most one is true, and both
 * are false in None rooms.
 */
using System;
using System.Linq;
using Network.Models;
using Red;
using UI.Core;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace UI.Windows.LeaderboardWindow
{
    public class CLeaderboardWindow : WindowContract<CLeaderboardWindow, Unit, int>
    {
        public ReactiveProperty<bool> LeaderboardActive = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> TeamsActive = new ReactiveProperty<bool>();

        protected override async UniTask InitializeWindow()
        {
            var room = await App.Network.ResolveAsync<CRoom>();
            room.Type
                .Select(t => t == RoomType.Team)
                .Subscribe(active => TeamsActive.Value = active);
            room.Type
                .Select(t => t != RoomType.Team && t != RoomType.None)
                .Subscribe(active => LeaderboardActive.Value = active);
        }
    }
}
