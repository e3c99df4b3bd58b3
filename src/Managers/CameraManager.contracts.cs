/*
 * Holds the UI and battle cameras as reactive values, so other code can read them once they are
 * set.
 */
using Red;
using UniRx;
using UnityEngine;

namespace Managers
{
    public class CCameraManager : RContract<CCameraManager>
    {
        public readonly ReactiveProperty<Camera> UICamera = new ReactiveProperty<Camera>();
        public readonly ReactiveProperty<Camera> BattleCamera = new ReactiveProperty<Camera>();
    }
}
