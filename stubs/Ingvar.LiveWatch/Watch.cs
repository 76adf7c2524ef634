// Stand-in for Ingvar's LiveWatch: watched getters and their formats are kept, UpdateAll reads each value; nothing is displayed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ingvar.LiveWatch
{
    public static class WatchColors
    {
        public static readonly Color Red = Color.red;
        public static readonly Color Green = Color.green;
    }

    public struct WatchValueFormat
    {
        public Color FillColor;
        public WatchValueFormat(Color fillColor) { FillColor = fillColor; }
    }

    public struct WatchReference<T>
    {
        internal WatchVariable<T> Variable;

        public WatchReference<T> AddConditionalValueFormat(Func<T, bool> condition, WatchValueFormat format)
        {
            // The condition is stored but never evaluated here; LiveWatch uses it to colour the
            // values that match in its window.
            Variable.Formats.Add((condition, format));
            return this;
        }
    }

    internal interface IWatchVariable { void Update(); }

    internal class WatchVariable<T> : IWatchVariable
    {
        public Func<T> Getter;
        /// <summary>
        /// Only the latest value is kept, while LiveWatch records a history of values for display.
        /// </summary>
        public T LastValue;
        public readonly List<(Func<T, bool> condition, WatchValueFormat format)> Formats = new List<(Func<T, bool>, WatchValueFormat)>();
        public void Update() => LastValue = Getter();
    }

    public static class Watch
    {
        private static readonly Dictionary<string, IWatchVariable> Variables = new Dictionary<string, IWatchVariable>();

        // The first registration of a name keeps its getter, as GetOrAdd does.
        public static WatchReference<T> GetOrAdd<T>(string path, Func<T> valueGetter)
        {
            if (!Variables.TryGetValue(path, out var v) || !(v is WatchVariable<T>))
                Variables[path] = v = new WatchVariable<T> { Getter = valueGetter };
            return new WatchReference<T> { Variable = (WatchVariable<T>)v };
        }

        public static void UpdateAll()
        {
            foreach (var v in Variables.Values) v.Update();
        }
    }
}
