/*
 * Caps how many tiles cast shadows per pass. Get finds or takes from the pool one ShadowInfo per
 * pattern, and Add counts each tile into a shared total. Process sorts the groups by tile count,
 * largest first, turns off shadows group by group until the total is within MaxShadow, then
 * returns every group to the pool and clears the total for the next pass.
 */
using DalvaRen.Engine3D;
using DalvaRen.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace DalvaRen
{
    class ShadowInfo : IComparable
    {
        public static int MaxShadow { get; set; } = 96;
        static int totalShadow = 0;
        public Pattern3D pattern;
        public static ShadowInfo Get(Pattern3D pattern)
        {
            var info= infos.Find((c) => c.pattern == pattern);
            if(info==null)
            {
                info=Pool<ShadowInfo>.Get();
                info.pattern =pattern;
                infos.Add(info);
            }
            return info;
        }
        public List<TileObject> listTile = new List<TileObject>();
        public int count => listTile.Count;
        public int CompareTo(object obj)
        {
            if (obj == null)
                return -1;
            // Compares the other count against this one, which sorts groups in descending order of
            // tile count; a null argument sorts after this one.
            return (obj as ShadowInfo).count.CompareTo(count);
        }
        public void Add(TileObject tile)
        {
            listTile.Add(tile);
            totalShadow++;
        }
        public void Release()
        {
            listTile.Clear();
            pattern = null;
            Pool<ShadowInfo>.Release(this);
        }

        static List<ShadowInfo> infos = new List<ShadowInfo>();

        public static void Process()
        {
            int index = 0;
            infos.Sort();
            while(totalShadow>MaxShadow)
            {
                // Whole groups are switched off, so the total can fall well below MaxShadow; with
                // 100 tiles in groups of 60 and 40, the 60 group loses shadows and 40 remain.
                var info = infos[index++];
                foreach(var o in info.listTile)
                {
                    o.meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
                }
                totalShadow -= info.listTile.Count;
            }
            foreach (var info in infos)
            {
                info.Release();
            }
            infos.Clear();
            totalShadow = 0;
        }

    }
}
