/*
 * Lets List.ConvertAll take a Func by passing a wrapping lambda to the built-in ConvertAll.
 */
using System;
using System.Collections.Generic;

public static class ListExtensions
{
    public static List<TDest> ConvertAll<TSource, TDest>(this List<TSource> source, Func<TSource, TDest> converter)
    {
        return source.ConvertAll(x => converter(x));
    }
}
