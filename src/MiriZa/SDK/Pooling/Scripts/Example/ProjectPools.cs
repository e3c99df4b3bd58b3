/*
 * Declares BulletPool, a closed Pool<Bullet> type that PoolsManager can hold and find by type.
 */
namespace MiriZa.SDK.Pooling.Scripts.Example
{
    public class ProjectPools
    {
        public sealed class BulletPool : Pool<Bullet>
        {}

    }
}
