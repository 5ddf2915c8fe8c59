/*
 * Generic helpers that reorder a list by an array of indexes and shuffle an int array in place.
 * SortList puts element index_array[i] at position i, and RandomSortArray builds a random ordering
 * of the given values. Both build the result in a separate collection and then write it back into
 * the caller's list or array.
 */
using System;
using System.Collections.Generic;
using types_namespace;


namespace jalsavel
{
    public class TemplateList<T> 
    {
        public void SortList(List<T> lst, int[] index_array)
        {
            // Mismatched lengths, and lists of zero or one element, are left unchanged. Indexes
            // are not validated: an out-of-range one throws before lst is cleared, and a repeated
            // one duplicates an element.
            if (lst.Count != index_array.Length || lst.Count <= 1)
                return;

            List<T> reordered = new List<T>();
            int arrSize = index_array.Length;
            T[] original = new T[arrSize];
            lst.CopyTo(original);
            for(int i = 0; i < arrSize; i++)
            {
                // For example, list [a,b,c] with index_array [2,0,1] becomes [c,a,b].
                reordered.Add(original[index_array[i]]);
            }

            // clear and copy
            lst.Clear();
            for(int i = 0; i < reordered.Count; ++i)
                lst.Add(reordered[i]);
        }
         

        public void RandomSortArray(int[] array)
        {
            int arrSize = array.Length;
            if (arrSize <= 1)
                return;

            List<int> shuffled = new List<int>(); // defalt size 0; 
            Random shiftRandom  = new Random();
            // seedShift is between 1 and 5.
            int seedShift = shiftRandom.Next()%5 + 1;
            // The seed is the clock ticks shifted right by 1 to 5 bits, chosen by shiftRandom.
            Random random = new Random((int)(DateTime.Now.Ticks >> seedShift));
            int selection = -1;
            int[] remaining = new int[arrSize];
            List<int> rest;
            array.CopyTo(remaining, 0);
            do
            {
                // Next() is non-negative, so the modulo picks a slot from 0 to arrSize-1 of the
                // values still remaining.
                selection = random.Next() % arrSize;
                shuffled.Add(remaining[selection]);

                // Rebuilds remaining without the picked slot, one shorter each pass. For example,
                // [1,2,3] with selection 1 appends 2 and leaves [1,3].
                rest = new List<int>();
                for(int i = 0; i < arrSize; i++)
                {
                    if(i != selection)
                        rest.Add(remaining[i]);
                }

                // copy
                remaining = new int[arrSize-1];
                rest.CopyTo(remaining);
                arrSize--;

            }while (arrSize  > 1);
            // The last value needs no draw. shuffled now holds each input value once, in the order
            // drawn.
            shuffled.Add(remaining[0]);
            shuffled.CopyTo(array);
        }

        /// <summary>
        /// Joins the values with commas and no spaces, so [3,1,2] gives "3,1,2"; an empty array
        /// gives an empty string.
        /// </summary>
        string ArrayToString(int[] array)
        {
            string ret_str = "";
            int arrSize = array.Length;
            for(int i = 0; i < arrSize ; ++i)
            {
                ret_str += array[i].ToString();
                if (i != arrSize-1)
                    ret_str += ',';
            }
            return ret_str;
        }
    }
}
