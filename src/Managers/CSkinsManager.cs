using Battle.Skins;
using Network.Models;
using Red;
using UniRx;
using UniRx.Async;

namespace Managers
{
    /// <summary>
    /// Keeps model for PlayerSkins
    /// </summary>
    public class CSkinsManager : RContract<CSkinsManager>
    {
        /* Outputs */
        /// <summary>
        /// Current, last used skin, got from MyPlayerInfo packet
        /// </summary>
        [Output("Current, last used skin, got from MyPlayerInfo packet")]
        public ReactiveProperty<PlayerSkin> Current
            = new ReactiveProperty<PlayerSkin>(PlayerSkin.Default);

        /// <summary>
        /// Set from each account packet and also on a successful unlock-all purchase.
        /// </summary>
        [Output]
        [Internal]
        public readonly ReactiveProperty<bool> IsUnlimitedSkins
            = new ReactiveProperty<bool>(false);

        /// <summary>
        /// Dictionary of prepared network account data
        /// </summary>
        [Output("Dictionary of prepared network account data")]
        public readonly ReactiveDictionary<int, SkinInfo> Skins
            = new ReactiveDictionary<int, SkinInfo>();

        /* Inputs */
        /// <summary>
        /// Used for selection or showing ads
        /// </summary>
        [Input("Used for selection or showing ads")]
        public readonly ReactiveCommand<PlayerSkin> Select
            = new ReactiveCommand<PlayerSkin>();

        /// <summary>
        /// Reactive binded command CAccountInfo -> this
        /// </summary>
        [Internal("Reactive binded command CAccountInfo -> this")]
        public readonly ReactiveCommand<AccountInfo> DataReceivedCommand
            = new ReactiveCommand<AccountInfo>();

        /// <summary>
        /// Fires right after DataReceivedCommand for the same packet.
        /// </summary>
        [Internal]
        public readonly ReactiveCommand DataReceivedLateCommand = new ReactiveCommand();

        public readonly ReactiveCommand UnlockAllSkinsCommand = new ReactiveCommand();

        /// <summary>
        /// Async binding for dependent data 
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        protected override async void Initialize()
        {
            // Nothing is bound until CAccountInfo resolves, so Skins, Current and IsUnlimitedSkins
            // keep their defaults until the first account data arrives.
            var info = await App.Network.ResolveAsync<CAccountInfo>();
            info.Data.Subscribe(data =>
            {
                // This order matters: Skins are rebuilt from the packet first, so
                // DataReceivedLateCommand subscribers see the updated Skins and Current for the
                // same packet.
                DataReceivedCommand.Execute(data);
                DataReceivedLateCommand.Execute();
                IsUnlimitedSkins.Value = data.skinsUnlocked;
            });
        }
    }
}
