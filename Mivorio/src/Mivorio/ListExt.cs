using System;
using System.Collections.Generic;
using Domain;

namespace Mivorio
{
    public static class ListExt
    {
        /// <summary>
        /// The action must not add or remove entries of the list, which is being enumerated.
        /// </summary>
        public static void ForEachItem<T>(this List<T> list, Action<T> action)
        {
            Algorithm.ForEachItem(list, action);
        }
    }
}
