/*
 * Example user that looks up BulletPool once in Start, then spawns a bullet in each Update and
 * returns it at once.
 */
using UnityEngine;
namespace MiriZa.SDK.Pooling.Scripts.Example
{
    public class SomeDummyManager : MonoBehaviour
    {
        private ProjectPools.BulletPool _pool;

        void Start()
        {
            // Start runs after Awake for objects loaded in the same scene, so
            // PoolsManager.Instance is set here when a manager is in that scene.
            _pool = PoolsManager.Instance.FindPool<ProjectPools.BulletPool>();
        }

        private void Update()
        {
            PoolEntry<Bullet> entry = _pool.Spawn();
            Bullet bullet = entry.Component;
            bullet.ReturnToPool();
        }
    }
}
