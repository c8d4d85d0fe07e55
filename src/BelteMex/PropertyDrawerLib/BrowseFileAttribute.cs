/*
 * Marks a field for browsing to a file or folder, with extension filters.
 */
using UnityEngine;

namespace BelteMex.PropertyDrawerLib
{
    public class BrowseFileAttribute : PropertyAttribute
    {
        public bool BrowseFolder;
        public string[] Extensions;
        public string GetDefaultRootMethod;
    }
}
