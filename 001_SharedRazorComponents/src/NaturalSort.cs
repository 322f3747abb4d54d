/*
 * LINQ ordering extensions that sort by a string key so that embedded numbers order by value.
 * Every digit run in every key is left-padded with zeros to the length of the longest digit run in
 * the source. The padded keys are then compared as strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SharedRazorComponents
{
    public static class NaturalSort{
        public static IOrderedEnumerable<T> OrderByAlphaNumeric<T>(this IEnumerable<T> source, Func<T,string> selector){ 
            // Enumerates the source once to find the longest digit run, and calls the selector
            // again during sorting. With no digits anywhere, Max sees no values and ?? gives 0, so
            // the keys stay unchanged. For example, with max 3, "a2" becomes "a002" and sorts
            // before "a010".
            int max = source.SelectMany(i => Regex.Matches(selector(i), @"\d+").Cast<Match>().Select(m => (int?)m.Value.Length)).Max() ?? 0;
            // Uses the default string comparer. The ThenBy variants accept an optional comparer
            // for the padded keys.
            return source.OrderBy(i => Regex.Replace(selector(i), @"\d+", m => m.Value.PadLeft(max, '0')));
        }
        public static IOrderedEnumerable<T> ThenByAlphaNumeric<T>(this IOrderedEnumerable<T> source, Func<T,string> selector, IComparer<string> comparer = null){ 
            int max = source.SelectMany(i => Regex.Matches(selector(i), @"\d+").Cast<Match>().Select(m => (int?)m.Value.Length)).Max() ?? 0;
            return source.ThenBy(i => Regex.Replace(selector(i), @"\d+", m=> m.Value.PadLeft(max, '0')), comparer);
        }
        public static IOrderedEnumerable<T> ThenByAlphaNumericDescending<T>(this IOrderedEnumerable<T> source, Func<T,string> selector, IComparer<string> comparer = null){ 
            int max = source.SelectMany(i => Regex.Matches(selector(i), @"\d+").Cast<Match>().Select(m => (int?)m.Value.Length)).Max() ?? 0;
            return source.ThenByDescending(i => Regex.Replace(selector(i), @"\d+", m => m.Value.PadLeft(max, '0')), comparer);
        }
    }

}
