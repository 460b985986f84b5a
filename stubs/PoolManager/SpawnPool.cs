// Stand-in for PoolManager's SpawnPool: spawns copies of a prefab under itself and keeps despawned ones for reuse.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public class SpawnPool : MonoBehaviour
	{
		public string poolName = "";

		// When above zero, despawned copies are destroyed every this many seconds.
		public float ManualDestroyedInterval;

		readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();
		readonly List<Transform> despawned = new List<Transform>();
		float lastCleanup;

		void Awake()
		{
			if (string.IsNullOrEmpty(poolName))
				poolName = gameObject.name;
			PoolManager.Pools[poolName] = this;
		}

		void OnDestroy()
		{
			SpawnPool registered;
			if (PoolManager.Pools.TryGetValue(poolName, out registered) && registered == this)
				PoolManager.Pools.Remove(poolName);
		}

		public Transform Spawn(Transform prefab)
		{
			return Spawn(prefab, Vector3.zero, Quaternion.identity);
		}

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
		{
			Transform inst = null;
			for (int i = 0; i < despawned.Count; i++)
			{
				if (despawned[i] != null && prefabOf[despawned[i]] == prefab)
				{
					inst = despawned[i];
					despawned.RemoveAt(i);
					break;
				}
			}
			if (inst == null)
			{
				inst = (Transform)Object.Instantiate(prefab, pos, rot);
				prefabOf[inst] = prefab;
			}
			inst.parent = transform;
			inst.position = pos;
			inst.rotation = rot;
			inst.gameObject.SetActive(true);
			return inst;
		}

		// The copy plays at once; its owner despawns it.
		public ParticleSystem Spawn(ParticleSystem prefab, Vector3 pos, Quaternion rot)
		{
			Transform inst = Spawn(prefab.transform, pos, rot);
			ParticleSystem ps = inst.GetComponent<ParticleSystem>();
			ps.Play();
			return ps;
		}

		public void Despawn(Transform instance)
		{
			// PoolManager logs an error for a repeated or foreign despawn; this stub ignores a
			// repeat and destroys a foreign instance.
			if (instance == null || despawned.Contains(instance))
				return;
			if (!prefabOf.ContainsKey(instance))
			{
				Destroy(instance.gameObject);
				return;
			}
			instance.gameObject.SetActive(false);
			instance.parent = transform;
			despawned.Add(instance);
		}

		void Update()
		{
			if (ManualDestroyedInterval > 0f && Time.time - lastCleanup >= ManualDestroyedInterval)
			{
				lastCleanup = Time.time;
				foreach (Transform t in despawned)
				{
					if (t != null)
					{
						prefabOf.Remove(t);
						Destroy(t.gameObject);
					}
				}
				despawned.Clear();
			}
		}
	}
}
