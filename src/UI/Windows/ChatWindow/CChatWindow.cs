/*
 * Gates opening the chat window on a chat config being present: the chat section of each server
 * list update is copied into Config, and OpenCommandEx forwards each execution to the base
 * OpenCommand.
 */
using System;
using System.Linq;
using Managers;
using Network;
using Red;
using UI.Core;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace UI.Windows.ChatWindow
{
    public class CChatWindow : WindowContract<CChatWindow, Unit, int>
    {
        [RContract.Input]
        public ReactiveCommand OpenCommandEx;

        [RContract.Internal]
        public readonly ReactiveProperty<ChatConfig> Config = new ReactiveProperty<ChatConfig>();

        protected override async UniTask InitializeWindow()
        {
            // CanExecute follows this stream, so until a non-null config arrives the command is
            // disabled and Execute does nothing.
            OpenCommandEx = Config
                .Select(c => c != null)
                .ToReactiveCommand();
            OpenCommandEx.Subscribe(_ => OpenCommand.Execute());
            var controller = await App.Common.ResolveAsync<CServerListManager>();
            controller.ServerList
                .Where(config => config?.chat != null)
                .Subscribe(config => this.Config.Value = config.chat);
        }

        public override bool Open()
        {
            // Returns false while no chat config has arrived, since the command is then disabled.
            return OpenCommandEx.Execute();
        }
    }
}
