/*
 * Writes each element of an array to a text file, one ToString() result per line, replacing any
 * existing contents of the file.
 */
using System.IO;
using UnityEngine;

namespace Fentevia
{
    public static class TextUtil
    {
        public static void Write<T>(T[] array, string file)
        {
            using (var sw = new StreamWriter(file, false))
            {
                for (int i = 0; i < array.Length; i++)
                {
                    sw.WriteLine(array[i].ToString());
                }
            }
        }
    }
}
