/*
 * Builds the emoticon panel's visibility flag once the game manager is resolved. It combines the
 * battle-session game state with the AvailableSmiles count. IsVisible is null until
 * InitializeAsync has finished, so readers must wait for initialization before subscribing.
 */
using Battle;
using Battle.Manager;
using Battle.Skins;
using Red;
using UniRx;
using UniRx.Async;

public class CEmoticonsPanel : RContractAsync<CEmoticonsPanel>
{
    [OutputAttribute] public readonly ReactiveProperty<MassSkin> Selected = new ReactiveProperty<MassSkin>(MassSkin.Default);
    [InternalAttribute] public readonly ReactiveProperty<int> AvailableSmiles = new ReactiveProperty<int>();
    [InternalAttribute] public IReadOnlyReactiveProperty<bool> IsVisible;
    
    protected override async UniTask InitializeAsync()
    {
        var game = await App.Common.ResolveAsync<CGameManager>();
        var battleState = game.GameState.Select(s => s == GameState.BattleSession);
        // Visible only in a battle session and with at least two smiles: a count of 1 gives false,
        // 2 gives true. DistinctUntilChanged keeps repeated equal results from reaching
        // subscribers.
        IsVisible = battleState.CombineLatest(AvailableSmiles, (isBattle, smiles) =>
                isBattle && smiles > 1)
            .DistinctUntilChanged()
            .ToReactiveProperty();
    }
}
