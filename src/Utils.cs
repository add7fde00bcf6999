/*
 * Static helpers: UpdateArray clears every entry at index count or above, StringToList and
 * ListToString convert between int lists and comma-separated text, and CompareStrings tests two
 * strings for equality character by character.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Utils
{
    public static Color32 Color32_Clear = Color.clear;
    public static LayerMask EmptyLayerMask = LayerMask.GetMask();

    /// <summary>
    /// A count of 0 or less clears the whole array. A count at or above Length changes nothing.
    /// </summary>
    public static void UpdateArray(ref int[] array, int count)
    {
        for(int i = 0; i < array.Length; i++)
        {
            if(i >= count)
            {
                array[i] = 0;
            }
        }
    }

    public static void UpdateArray(ref Vector2[] array, int count)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (i >= count)
            {
                array[i] = Vector2.zero;
            }
        }
    }

    public static void UpdateArray(ref Vector3[] array, int count)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (i >= count)
            {
                array[i] = Vector3.zero;
            }
        }
    }

    public static void UpdateArray(ref Color32[] array, int count)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (i >= count)
            {
                array[i] = Color32_Clear;
            }
        }
    }

    /// <summary>
    /// "3,5" gives [3, 5], and an empty string gives an empty list. int.Parse throws on any part
    /// that is not an integer, including the empty part in "1,,2".
    /// </summary>
    public static List<int> StringToList(string s)
    {
        Debug.Log("STRING TO LIST: " + s);
        List<int> arr = new List<int>();
        if (s.Length > 0)
        {
            string[] temp = s.Split(',');
            for (int i = 0; i < temp.Length; i++)
            {
                arr.Add(int.Parse(temp[i]));
            }
        }
        return arr;
    }

    /// <summary>
    /// Inverse of StringToList: [3, 5] gives "3,5", and an empty list gives an empty string.
    /// </summary>
    public static string ListToString(List<int> l)
    {
        string res = string.Empty;
        for (int i = 0; i < l.Count; i++)
        {
            res += l[i].ToString();
            if (i < l.Count - 1)
            {
                res += ',';
            }
        }
        return res;
    }

    /// <summary>
    /// Custom string equal method
    /// </summary>
    /// <param name="str1">string 1</param>
    /// <param name="str2">string 2</param>
    public static bool CompareStrings(string str1, string str2)
    {
        // Compares characters one by one, so case counts. A null argument throws when Length is
        // read.
        if (str1.Length != str2.Length)
        {
            return false;
        }
        for (int i = 0; i < str1.Length; i++)
        {
            if (str1[i] != str2[i])
            {
                return false;
            }
        }
        return true;
    }
}
