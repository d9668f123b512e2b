/*
 * In-place list helpers and a string comparer for sorting grids. ReverseInPlace swaps items from
 * both ends inward, and InsertionSort orders a list stably by a key taken from each item.
 * ToInvertible wraps a comparer so that the same InsertionSort can also sort descending.
 * AlphanumComparatorFast compares runs of digits by their numeric value and other characters
 * case-insensitively, and Default is one shared instance of it.
 */
using System;
using System.Collections.Generic;

namespace CalvoTor
{
    /// <summary>
    /// In-place sorting helpers for lists bound to grids.
    /// </summary>
    public static class ListExtensions
    {
        public static void ReverseInPlace<T>( this IList<T> list )
        {
            // On an empty or one-item list high starts at or below low, so nothing is swapped; in
            // an odd-length list the middle item stays where it is.
            for( int low = 0, high = list.Count - 1; low < high; ++low, --high )
            {
                T item = list[ low ];
                list[ low ] = list[ high ];
                list[ high ] = item;
            }
        }

        /// <summary>
        /// Stable sort of the list by the key each item gives.
        /// </summary>
        public static void InsertionSort<T, K>( this IList<T> list, Func<T, K> keySelector, IComparer<K> comparer )
        {
            for( int i = 1; i < list.Count; ++i )
            {
                T item = list[ i ];
                K key = keySelector( item );
                int j = i - 1;

                // The strict "> 0" stops at an equal key, so equal items keep their relative
                // order. The key of list[j] is recomputed on every comparison.
                while( j >= 0 && comparer.Compare( keySelector( list[ j ] ), key ) > 0 )
                {
                    list[ j + 1 ] = list[ j ];
                    --j;
                }

                // j + 1 is the gap left after the larger items moved right. For keys [3, 1] at i =
                // 1, the 3 shifts to index 1, j becomes -1, and the 1 lands at index 0.
                list[ j + 1 ] = item;
            }
        }

        /// <summary>
        /// The comparer as it is for an ascending sort, inverted for a descending one.
        /// </summary>
        public static IComparer<T> ToInvertible<T>( this IComparer<T> comparer, bool ascending )
        {
            // Swapping the arguments reverses the order, while equal pairs still compare as 0, so
            // a descending sort stays stable.
            return ascending ? comparer : Comparer<T>.Create( ( x, y ) => comparer.Compare( y, x ) );
        }
    }

    /// <summary>
    /// Compares strings so that runs of digits compare by their value: "Site2" before "Site10".
    /// </summary>
    public class AlphanumComparatorFast : IComparer<string>
    {
        public static readonly AlphanumComparatorFast Default = new AlphanumComparatorFast();

        public int Compare( string x, string y )
        {
            if( x == null || y == null )
                return ( x == null ? 0 : 1 ) - ( y == null ? 0 : 1 );

            int i = 0, j = 0;
            while( i < x.Length && j < y.Length )
            {
                int result;
                if( char.IsDigit( x[ i ] ) && char.IsDigit( y[ j ] ) )
                {
                    int startX = i, startY = j;
                    while( i < x.Length && char.IsDigit( x[ i ] ) ) ++i;
                    while( j < y.Length && char.IsDigit( y[ j ] ) ) ++j;

                    // Leading zeros are dropped so that "007" and "7" compare as the same number;
                    // "000" trims to an empty string.
                    string digitsX = x.Substring( startX, i - startX ).TrimStart( '0' );
                    string digitsY = y.Substring( startY, j - startY ).TrimStart( '0' );
                    // A longer run without leading zeros is the bigger number, and runs of equal
                    // length compare digit by digit. For "10" against "9" the lengths are 2 and 1,
                    // so the result is positive. The digits are never parsed, so a long run cannot
                    // overflow.
                    result = digitsX.Length != digitsY.Length ? digitsX.Length - digitsY.Length : string.CompareOrdinal( digitsX, digitsY );
                }
                else
                {
                    result = char.ToUpperInvariant( x[ i ] ).CompareTo( char.ToUpperInvariant( y[ j ] ) );
                    ++i;
                    ++j;
                }

                if( result != 0 )
                    return result;
            }

            // If one string still has characters left, it sorts later, so "Site" comes before
            // "Site2". If both strings ended, they are equal.
            return ( x.Length - i ) - ( y.Length - j );
        }
    }
}
