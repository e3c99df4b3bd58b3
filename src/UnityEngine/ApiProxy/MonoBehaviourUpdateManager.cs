/*
 * Runs all objects registered with the manual tick system from one Unity component. Each Update
 * and FixedUpdate applies pending registrations, calls Tick or FixedTick on every registered
 * object with Unity's frame or fixed delta, then applies what those calls queued.
 */
using UnityEngine;

namespace UnityEngine.ApiProxy
{
    public class MonoBehaviourUpdateManager : MonoBehaviour
    {
        private void Update()
        {
            var deltaTime = Time.deltaTime;
            // Objects enabled or disabled since the last loop join or leave before it.
            MonoBehaviourManual.CommitTick();

            foreach (var tickable in MonoBehaviourManual.Tickable)
            {
                tickable.Value.Tick(deltaTime);
            }

            // Applies enables and disables made during the loop right away, such as a cell that
            // disables itself once it stops.
            MonoBehaviourManual.CommitTick();
        }

        private void FixedUpdate()
        {
            var deltaTime = Time.fixedDeltaTime;
            MonoBehaviourManual.CommitFixed();

            foreach (var fixedTickable in MonoBehaviourManual.FixedTickable)
            {
                fixedTickable.Value.FixedTick(deltaTime);
            }

            MonoBehaviourManual.CommitFixed();
        }
    }
}
