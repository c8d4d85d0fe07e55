/*
 * Two static helpers: one derives a parent folder from a path string, and one reads named settings
 * from the JSON TextAsset "AppSettings" under Resources, parsing it once and caching the result.
 */
using UnityEngine;
using BelteMex.Network;

namespace EVVAVEX
{
    public static class Util
    {
        /// <summary>
        /// "a/b/c" gives "a/b" and "a/b/" gives "a" through recursion on "a/b". "C:/x" gives "C:/"
        /// and "/x" gives "/", keeping a root or drive separator. A path with no separator gives an
        /// empty string.
        /// </summary>
        public static string GetParentFolder(string path)
        {
            int last = path.LastIndexOfAny(new char[] { '/', '\\' });
            if (last < 0)
            {
                return string.Empty;
            }
            if (last == path.Length - 1)
            {
                if (last > 0)
                {
                    char c = path[last - 1];

                    if (c == '/' || c == ':' || c == '\\')
                    {
                        return path;
                    }
                    return GetParentFolder(path.Substring(0, path.Length - 1));
                }
                else
                {
                    return path;
                }
            }
            else
            {
                if (last > 0)
                {
                    char c = path[last - 1];

                    if (c == '/' || c == ':' || c == '\\')
                    {
                        return path.Substring(0, last + 1);
                    }
                    return path.Substring(0, last);
                }
                else if (last == 0)
                {
                    return path.Substring(0, 1);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Cached after the first successful parse. A missing asset or bad JSON is not cached, so
        /// it is retried on each call.
        /// </summary>
        static JSONClass config;
        /// <summary>
        /// Returns null when the asset is missing, the JSON is invalid, or config[name] is null.
        /// </summary>
        public static string GetAppVariable(string name)
        {
            if (config == null)
            {
                TextAsset asset = Resources.Load<TextAsset>("AppSettings");
                if (asset == null)
                {
                    return null;
                }

                try
                {
                    config = JSON.Parse(asset.text).AsObject;
                }
                catch (System.Exception ex)
                {
                    return null;
                }
            }

            JSONNode node = config[name];
            if (node != null)
            {
                return node.Value;
            }

            return null;
        }
    }
}
