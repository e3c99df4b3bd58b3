/*
 * Background contract: a Back pushed into Select is applied by the manager, which then reports it
 * through Selected.
 */
using Red;
using UniRx;

namespace Managers
{
    public class CBackgroundManager : RContract<CBackgroundManager>
    {
        protected override void Initialize() { }
        [Output] public readonly ReactiveProperty<Back> Selected = new ReactiveProperty<Back>();
        [Input] public readonly ReactiveCommand<Back> Select = new ReactiveCommand<Back>();
    }
}
