/*
 * Moves a GameObject onto one layer and, by default, its whole hierarchy as well.
 */
using UnityEngine;

namespace DalvaRen.Utils
{
	public static class GameObjectExtension
	{
		public static void SetLayer(this GameObject parent, int layer, bool includeChildren = true)
		{
			parent.layer = layer;

			if (!includeChildren) 
				return;

			// Passing true also reaches inactive children, and the returned list includes the
			// parent itself.
			foreach(Transform trans in parent.transform.GetComponentsInChildren<Transform>(true))
			{
				trans.gameObject.layer = layer;
			}
		}
	}
}
