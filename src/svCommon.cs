/*
 * Static helpers that parse separator-delimited lists of floats and swap path separators between
 * backslash and forward slash.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

/// <summary>
/// Helper class.
/// </summary>

public class svCommon
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <returns>None</returns>

    public svCommon()
    {
    }

    /// <summary>
    /// Counts the items in list and, when Data is not null, also parses each one with float.Parse;
    /// a null Data only counts them. The last character closes the final item; e.g. "10;20" with
    /// ';' adds 10 and 20 and returns 2, while an empty string returns 0.
    /// </summary>
    public static int ParseList(List<float> Data, char separator, string list)
    {
        int num_values = 0;

        string Temp = string.Empty;

        for (int i = 0; i < list.Length; i++)
        {
            if (list[i] == separator || i == list.Length - 1)
            {
                if (i == list.Length - 1)
                {
                    Temp += list[i];
                }

                if (Data != null)
                {
                    Data.Add(float.Parse(Temp));
                }

                num_values++;
                Temp=string.Empty;
            }
            else
            {
                Temp += list[i];
            }

        }

        return num_values;
    }

    /// <summary>
    /// When toMac is true backslashes become forward slashes; otherwise forward slashes become
    /// backslashes.
    /// </summary>
    public static string ConvertPath(string fileName, bool toMac)
    {
        if (toMac)
        {
            return fileName.Replace('\\', '/');
        }

        return fileName.Replace('/', '\\');
    }
}
