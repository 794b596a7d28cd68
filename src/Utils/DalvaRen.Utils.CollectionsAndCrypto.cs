/*
 * Small shared helpers: a list containment test, a collection whose items act as their own keys,
 * and a component that reversibly scrambles long values using a serialized key and a rotation
 * count taken from that key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices.ComTypes;

namespace DalvaRen.Utils
{
    public static class CollectionHelper
    {
        /// <summary>
        /// True when every element of b is found in a; an empty b gives true. Duplicates in b are
        /// not counted against a.
        /// </summary>
        public static bool Contains<T>(this List<T> a, List<T> b)
        {
            for (int i = 0; i < b.Count; i++)
            {
                if (!a.Contains(b[i]))
                    return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Each item is its own key, so lookups find the stored instance that equals the given value.
    /// </summary>
    public class SelfKeyedfCollection<T> : System.Collections.ObjectModel.KeyedCollection<T, T>
    {
        protected override T GetKeyForItem(T item)
        {
            return item;
        }

        public bool TryGetValue(T key, out T item)
        {
            if (key == null) throw new ArgumentNullException("key");
            // KeyedCollection creates its lookup dictionary lazily; until then, the loop below
            // does a linear scan using the same comparer.
            if (Dictionary != null)
                return Dictionary.TryGetValue(key, out item);

            foreach (T itemInItems in Items)
            {
                T keyInItems = GetKeyForItem(itemInItems);
                if (keyInItems != null && Comparer.Equals(key, keyInItems))
                {
                    item = itemInItems;
                    return true;
                }
            }

            item = default(T);
            return false;
        }
    }
    /// <summary>
    /// Encode and Decode go through the instance set in Start, so a Crypto component must have
    /// started before either is called.
    /// </summary>
    public class Crypto : MonoBehaviour
    {
        static Crypto Ins
        {
            get;
            set;
        }
        [SerializeField]
        long key;
        int bits;
        public static long Encode(long value)
        {
            return Ins._Encode(value);
        }
        public static long Decode(long value)
        {
            return Ins._Decode(value);
        }

        private void Start()
        {
            Ins = this;
            // The low 6 bits of the key give a rotation count from 0 to 63.
            bits = (int)key & 63;
        }

        long _Encode(long value)
        {
            return (value ^ key).RotateRight(bits);
        }

        long _Decode(long value)
        {
            // Decode reverses the order of Encode's steps: it rotates left by the same count, then
            // XORs with the key.
            return value.RotateLeft(bits) ^ key;
        }
    }
}
