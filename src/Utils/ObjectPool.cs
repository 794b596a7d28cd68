/*
 * Static stacks that recycle instances, one pool per closed type T: Get returns the most recently
 * released item or builds a new one, and Release pushes it back. ConcurrentPool uses a
 * ConcurrentStack, whose TryPop and Push may run on several threads at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DalvaRen.Utils
{
	public static class Pool<T>  where T:new()
	{
		static Stack<T> pool = new Stack<T>(2048);

		public static int Count => pool.Count;
		
		public static T Get()
		{
			if (pool.Count > 0)
			{
				return pool.Pop();
			}
			else
			{
				return Activator.CreateInstance<T>();
			}
		}

		/// <summary>
		/// Items are stored as they are, and releasing one twice lets two Gets return the same
		/// instance.
		/// </summary>
		public static void Release(T item)
		{
			pool.Push(item);
		}
	}
	
	
	public static class ConcurrentPool<T>  where T:new()
	{
		static ConcurrentStack<T> pool = new ConcurrentStack<T>();

		public static int Count => pool.Count;
		
		public static T Get()
		{
			
			if (!pool.TryPop(out T result))
			{
				return Activator.CreateInstance<T>();
			}


			return result;
		}

		public static void Release(T item)
		{
			pool.Push(item);
		}
	}

	public static class ListPool<T>
	{
		private static Stack<List<T>> pool = new Stack<List<T>>();

		public static List<T> Get()
		{
			if (pool.Count > 0 )
			{
				return pool.Pop();
			}
			else
			{
				return new List<T>();
			}
		}

		public static void Release(List<T> item)
		{
			// Clearing here means every list from Get starts empty; a null item throws.
			item.Clear();
			pool.Push(item);
		}
	}
}
