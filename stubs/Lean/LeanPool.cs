// Replacement for the Lean Pool plug-in, written from the game's calls: clones of its prefab are
// spawned relative to the given parent and taken back, inactive, under the pool.
using System.Collections.Generic;
using UnityEngine;

namespace Lean
{
	public class LeanPool : MonoBehaviour
	{
		public GameObject Prefab;

		List<GameObject> despawned = new List<GameObject>();

		/// <summary>Position and rotation are relative to the parent (the world without one).</summary>
		public GameObject FastSpawn(Vector3 position, Quaternion rotation, Transform parent = null)
		{
			GameObject clone;
			if (despawned.Count > 0) {
				clone = despawned[despawned.Count - 1];
				despawned.RemoveAt(despawned.Count - 1);
			} else {
				clone = Instantiate(Prefab);
			}
			clone.transform.SetParent(parent, false);
			clone.transform.localPosition = position;
			clone.transform.localRotation = rotation;
			clone.SetActive(true);
			return clone;
		}

		public void FastDespawn(GameObject clone, float delay)
		{
			if (delay > 0f) {
				PlayerLoop.After(delay, () => FastDespawn(clone, 0f), null);
			} else if (clone && !despawned.Contains(clone)) {
				clone.SetActive(false);
				clone.transform.SetParent(transform, false);
				despawned.Add(clone);
			}
		}
	}
}
