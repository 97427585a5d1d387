// Stand-in for PoolManager's PathologicalGames: a pool of instances of prefabs known by name.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public class SpawnPool : MonoBehaviour
	{
		private readonly Dictionary<string, Transform> m_prefabs = new Dictionary<string, Transform>();
		private readonly Dictionary<string, List<Transform>> m_despawned = new Dictionary<string, List<Transform>>();
		private readonly Dictionary<Transform, string> m_spawned = new Dictionary<Transform, string>();
		private int m_instanceCount;

		// Host: makes _prefab spawnable under its name.
		public void AddPrefab(GameObject _prefab)
		{
			m_prefabs[_prefab.name] = _prefab.transform;
			m_despawned[_prefab.name] = new List<Transform>();
		}

		public Transform Spawn(string _prefabName)
		{
			return Spawn(_prefabName, transform);
		}

		// Reuses a despawned instance (activated again) or instantiates a new one, under _parent with the
		// prefab's local position, rotation and scale.
		public Transform Spawn(string _prefabName, Transform _parent)
		{
			Transform prefab;
			if (!m_prefabs.TryGetValue(_prefabName, out prefab))
			{
				Debug.LogError("SpawnPool " + name + ": no prefab " + _prefabName);
				return null;
			}
			List<Transform> despawned = m_despawned[_prefabName];
			despawned.RemoveAll(_t => _t == null);
			Transform instance;
			if (despawned.Count > 0)
			{
				instance = despawned[despawned.Count - 1];
				despawned.RemoveAt(despawned.Count - 1);
				instance.SetParent(_parent, false);
			}
			else
			{
				instance = Instantiate(prefab, _parent);
				instance.name = _prefabName + (++m_instanceCount).ToString("000");
			}
			instance.localPosition = prefab.localPosition;
			instance.localRotation = prefab.localRotation;
			instance.localScale = prefab.localScale;
			m_spawned[instance] = _prefabName;
			instance.gameObject.SetActive(true);
			return instance;
		}

		// Deactivates the instance and keeps it under the pool for the next Spawn.
		public void Despawn(Transform _instance)
		{
			string prefabName;
			if (_instance == null || !m_spawned.TryGetValue(_instance, out prefabName))
			{
				Debug.LogWarning("SpawnPool " + name + ": " + (_instance == null ? "null" : _instance.name) + " is not spawned by this pool");
				return;
			}
			m_spawned.Remove(_instance);
			_instance.gameObject.SetActive(false);
			_instance.SetParent(transform, false);
			m_despawned[prefabName].Add(_instance);
		}
	}
}
