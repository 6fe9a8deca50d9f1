/*
 * Keeps a shared, static set of float lists for a script host, each addressed by the numeric id
 * that list_new returns. Every function reads its inputs from args, clears that list and, where it
 * has a result, adds the result back to args as a float.
 */
using System;
using System.Collections.Generic;

namespace Twiggery.Plugin.Core
{
	public class Core
	{
        /// <summary>
        /// An id is a position in this list. No single list is ever removed, so ids stay valid
        /// until list_init empties the whole set and numbering starts again from zero.
        /// </summary>
        static List<List<float>> listContainer = new List<List<float>>();

        public static void list_init(List<object> args)
        {
            listContainer.Clear();
        }

        public static void list_new(List<object> args)
        {
            // Inputs arrive boxed as float, so they are unboxed as float before the cast to int,
            // which truncates: 3.7 becomes 3.
            var size = (int)(float)args[0];
            args.Clear();
            // The new id is the count before adding: with two lists present, the new list gets id
            // 2.
            var id = (float)listContainer.Count;
            listContainer.Add(new List<float>());
            for (var i = 0; i < size; i++)
            {
                listContainer[(int)id].Add(0f);
            }
            args.Add(id);
        }

        public static void list_get(List<object> args)
        {
            var index = (int)(float)args[0];
            var id = (int)(float)args[1];
            args.Clear();
            var result = listContainer[id][index];
            args.Add(result);
        }

        /// <param name="args">value,index,id</param>
        static void list_set(List<object> args)
        {
            var value = (float)args[0];
            var index = (int)(float)args[1];
            var id = (int)(float)args[2];
            args.Clear();
            listContainer[id][index] = value;
        }

        static void list_add(List<object> args)
        {
            var value = (float)args[0];
            var id = (int)(float)args[1];
            args.Clear();
            listContainer[id].Add(value);
        }

        static void list_remove(List<object> args)
        {
            var index = (int)(float)args[0];
            var id = (int)(float)args[1];
            args.Clear();
            listContainer[id].RemoveAt(index);
        }

        static void list_clear(List<object> args)
        {
            var id = (int)(float)args[0];
            args.Clear();
            listContainer[id].Clear();
        }

        public static void list_count(List<object> args)
        {
            var id = (int)(float)args[0];
            args.Clear();
            var result = (float)listContainer[id].Count;
            args.Add(result);
        }

        public static void getTickCount(List<object> args)
        {
            // Unlike the others, this does not clear args, so the tick count is appended after any
            // entries already there.
            var result = (float)Environment.TickCount;
            args.Add(result);
        }

    }
}
