/*
 * Example pooled component whose ReturnToPool hands itself back through the pool stored in its
 * PoolEntry.
 */
using UnityEngine;
namespace MiriZa.SDK.Pooling.Scripts.Example
{
    public class Bullet : MonoBehaviour, IPooled<Bullet>
    {
        public PoolEntry<Bullet> PoolEntry { get; set;}
        public void ReturnToPool()
        {
            PoolEntry.Pool.Return(this);
        }
    }
}
