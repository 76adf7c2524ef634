// Stand-in for Sirenix.Utilities (Odin): the collection extensions the scripts call, and GlobalConfig assets.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.Utilities
{
    public static class LinqExtensions
    {
        // Runs the action on every element now, then hands the same sequence back.
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source) action(item);
            return source;
        }

        public static bool IsNullOrEmpty(this IList list) => list == null || list.Count == 0;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GlobalConfigAttribute : Attribute
    {
        public string AssetPath { get; }
        public GlobalConfigAttribute(string assetPath) { AssetPath = assetPath; }
    }

    // One shared config instance, created on first use (there are no assets to load it from).
    public abstract class GlobalConfig<T> : ScriptableObject where T : GlobalConfig<T>
    {
        private static T _instance;

        public static T Instance => _instance != null ? _instance : (_instance = ScriptableObject.CreateInstance<T>());
    }
}
