/*
 * Pool contracts: IPool lets PoolsManager drive pools without knowing their type argument. IPooled
 * lets an object return itself, and IPooled<T> adds the typed link to its PoolEntry.
 */
using System;
namespace MiriZa.SDK.Pooling
{
    public interface IPool
    {
        int MinimalSize { get; }
        int CurrentSize { get; }
        void Initialize();
        Type GetComponentType();
        void Expand();
        void Return(IPooled component);
    }

    public interface IPooled<T> : IPooled where T : UnityEngine.Component
    {
        new PoolEntry<T> PoolEntry { get; set;}
    }

    public interface IPooled
    {
        void ReturnToPool();
    }
}
