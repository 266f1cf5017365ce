using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Looks up the game's texts in Resources/Strings.txt, which holds lines of NAME=text.
/// </summary>
public static class StringHelper
{
    static Dictionary<string, string> mStrings;

    /// <summary>
    /// "[NAME]" becomes NAME's text formatted with the arguments; a key with no text comes back
    /// unchanged.
    /// </summary>
    public static string LocalizeWithFormat(string key, params object[] args)
    {
        if (mStrings == null)
        {
            mStrings = new Dictionary<string, string>();
            TextAsset file = (TextAsset)Resources.Load("Strings");
            foreach (string line in file.text.Split('\n'))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    mStrings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).TrimEnd('\r');
                }
            }
        }

        string text;
        if (key.Length < 2 || key[0] != '[' || key[key.Length - 1] != ']' ||
            !mStrings.TryGetValue(key.Substring(1, key.Length - 2), out text))
        {
            return key;
        }
        return args.Length > 0 ? string.Format(text, args) : text;
    }
}
