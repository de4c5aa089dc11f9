// Stand-in for the PathologicalGames PoolManager plug-in: named pools of prefab instances that are
// spawned (a despawned one reused first) and despawned (deactivated) instead of made and destroyed.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly Dictionary<string, SpawnPool> Pools = new Dictionary<string, SpawnPool>();
        static PoolManager() { Host.Resetting += () => Pools.Clear(); }
    }

    public class PrefabsDict : Dictionary<string, Transform> { }

    /// <summary>Registered under poolName when it wakes; the scene fills the prefab table.</summary>
    public class SpawnPool : MonoBehaviour
    {
        public string poolName;
        public PrefabsDict prefabs = new PrefabsDict();
        readonly List<(Transform prefab, Transform instance)> _instances = new List<(Transform, Transform)>();

        void Awake() { PoolManager.Pools[poolName] = this; }
        void OnDestroy() { if (PoolManager.Pools.TryGetValue(poolName, out SpawnPool p) && p == this) PoolManager.Pools.Remove(poolName); }

        public Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            _instances.RemoveAll(i => i.instance == null);
            Transform t = _instances.FirstOrDefault(i => i.prefab == prefab && !i.instance.gameObject.activeSelf).instance;
            if (t == null)
            {
                t = Instantiate(prefab);
                t.name = prefab.name + "(Clone)" + (_instances.Count + 1).ToString("000");
                _instances.Add((prefab, t));
            }
            t.SetParent(parent ?? transform, false);
            t.position = position;
            t.rotation = rotation;
            t.gameObject.SetActive(true);
            return t;
        }
        public Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation) => Spawn(prefab, position, rotation, null);
        public Transform Spawn(Transform prefab, Transform parent) => Spawn(prefab, parent.position, parent.rotation, parent);

        public void Despawn(Transform instance)
        {
            // An instance this pool did not spawn is ignored without a message in this stub,
            // whereas the PoolManager plug-in logs an error when the instance is not found in the
            // pool.
            if (instance == null || !_instances.Any(i => i.instance == instance)) return;
            instance.gameObject.SetActive(false);
            instance.SetParent(transform, false);
        }
        public void Despawn(Transform instance, float seconds) => Host.After(seconds, () => Despawn(instance));
        public void DespawnAll() { foreach (var i in _instances.ToArray()) if (i.instance != null && i.instance.gameObject.activeSelf) Despawn(i.instance); }

        /// <summary>Instances that are spawned now.</summary>
        public IEnumerable<Transform> Spawned => _instances.Where(i => i.instance != null && i.instance.gameObject.activeSelf).Select(i => i.instance);
    }
}
