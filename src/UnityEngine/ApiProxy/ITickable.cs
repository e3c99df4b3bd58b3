namespace UnityEngine.ApiProxy
{
    /// <summary>
    /// Called by MonoBehaviourUpdateManager each Update with Time.deltaTime.
    /// </summary>
    public interface ITickable
    {
        void Tick(float dt);
    }

    /// <summary>
    /// Called by MonoBehaviourUpdateManager each FixedUpdate with the fixed step.
    /// </summary>
    public interface IFixedTickable
    {
        void FixedTick(float dt);
    }
}
