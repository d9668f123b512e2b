/*
 * Pairs a value with a stopwatch that restarts whenever the value is assigned, so Milliseconds
 * tells how long the current value has been held.
 */
using System;

namespace TalleNia.Util
{
    public class StateStopwatch<T>
    {
        private T value;
        private System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();

        public StateStopwatch()
        { }

        public StateStopwatch(T val)
        {
            // Sets the field directly, so the timer stays stopped and Milliseconds reads 0 until
            // Value is first assigned.
            this.value = val;
        }

        public T Value
        {
            get { return value; }
            // Restarts even when the same value is assigned again.
            set { this.value = value; timer.Restart(); }
        }

        public long Milliseconds
        {
            get { return timer.ElapsedMilliseconds; }
        }

        #region overload operators

        /// <summary>
        /// Compares the held value, not the wrapper; a null wrapper throws when reading a.Value.
        /// </summary>
        public static bool operator ==(StateStopwatch<T> a, T b)
        { return object.Equals(a.Value, b); }

        public static bool operator !=(StateStopwatch<T> a, T b)
        { return !object.Equals(a.Value, b); }

        public override bool Equals(object obj)
        { return base.Equals(obj); }

        public override int GetHashCode()
        { return base.GetHashCode(); }

        #endregion
    }
}
