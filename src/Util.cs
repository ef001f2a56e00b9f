/*
 * Collects small general helpers: a mutable pair struct and list wrappers that share one protected
 * list, where the base type only reads and the derived type adds writes. It also provides Rect and
 * Vector2 formatting, a Value struct that records whether it was ever assigned, and a coroutine
 * that waits in unscaled time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Util
{
    public struct Pair<T, U>
    {
        public Pair(T _first, U _second)
        {
            first = _first;
            second = _second;
        }

        public T First { get { return first; } set { first = value; } }
        public U Second { get { return second; } set { second = value; } }

        public override string ToString()
        {
            return @"{first: " + first.ToString() + @", second: " + second.ToString() + @"}";
        }

        private T first;
        private U second;
    }

    /// <summary>
    /// Callers can only read through this type; managedList is shared with derived classes, and the
    /// private setters do nothing.
    /// </summary>
    public class ImmutableList<T>
    {
        public T this[int index]
        {
            get { return managedList[index]; }
            private set { }
        }

        public int Count { get { return managedList.Count; } private set { } }

        protected List<T> managedList = new List<T>();
    }

    /// <summary>
    /// The writable indexer applies only when the reference is typed as MutableList; through an
    /// ImmutableList reference the read-only indexer is used. Add and Clear change the same list
    /// the base members read.
    /// </summary>
    public class MutableList<T> : ImmutableList<T>
    {
        public T this[int index]
        {
            get { return managedList[index]; }
            set { managedList[index] = value; }
        }

        public void Clear()
        {
            managedList.Clear();
        }

        public void Add(T item)
        {
            managedList.Add(item);
        }
    }

    public static string ToString(Rect rect, string fmt)
    {
        return "(left:" + rect.x.ToString(fmt) +
                     ", top:" + rect.y.ToString(fmt) +
                     ", width:" + rect.width.ToString(fmt) +
                     ", height:" + rect.height.ToString(fmt) + ")";
    }

    public static string ToString(Vector2 vec, string fmt)
    {
        return "(" + vec.x.ToString(fmt) + ", " + vec.y.ToString(fmt) + ")";
    }

    /// <summary>
    /// Assigning a T through the implicit conversion marks the value set and not pending.
    /// default(Value&lt;T&gt;) is unset and holds default(T). UnSet resets the value to the static
    /// DefaultValue, which every Value&lt;T&gt; of the same T shares.
    /// </summary>
    public struct Value<T> where T : new()
    {
        private T value;
        private bool isSet;

        private static T defaultValue;

        public void UnSet()
        {
            isSet = false;
            value = defaultValue;
        }

        private bool isPending;
        public bool IsPending
        {
            get { return isPending; }
            set { isPending = value; }
        }

        public bool IsSet()
        {
            return isSet;
        }

        public static T DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        public static implicit operator T(Value<T> param)
        {
            return param.value;
        }

        public static implicit operator Value<T>(T param)
        {
            return new Value<T>
            {
                value = param,
                isSet = true,
                isPending = false
            };
        }
    }

    /// <summary>
    /// WaitForSeconds based on real time, ignoring the Unity timeScale
    /// </summary>
    /// <param name="time">Time in seconds to wait for</param>
    /// <returns>Enumerator</returns>
    public static IEnumerator WaitForRealSeconds(float time)
    {
        float start = Time.realtimeSinceStartup;
        // Comparing against realtimeSinceStartup means Time.timeScale, even 0, does not stretch
        // the wait; yielding null resumes the loop once per frame.
        while(Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }
    }
}
