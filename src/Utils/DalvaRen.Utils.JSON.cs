/*
 * Converts lists to and from JSON with Unity's JsonUtility, which does not take a list at the top
 * level, so every list travels as the Items field of a serializable wrapper object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace DalvaRen.Utils
{
	public static class JsonHelper
	{
		public static List<T> FromJson<T>(string json)
		{
			var wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
			return wrapper.Items;
		}

		public static string ToJson<T>(List<T> list)
		{
			Wrapper<T> wrapper = new Wrapper<T>()
			{
				Items = list
			};

			return JsonUtility.ToJson(wrapper);
		}

		// for pretty behavior
		public static string ToJson<T>(List<T> list, bool prettyPrint)
		{
			Wrapper<T> wrapper = new Wrapper<T>()
			{
				Items = list
			};
			return JsonUtility.ToJson(wrapper, prettyPrint);
		}

		[Serializable]
		private class Wrapper<T>
		{
			public List<T> Items;
			/// <summary>
			/// Written into every output next to Items; FromJson returns only Items, so this value
			/// is dropped on reading.
			/// </summary>
			public string Warning = "Don't touch id parameter,  you will regret it";
		}
	}


	
}
