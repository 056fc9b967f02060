/*
 * Walks a path of registry subkey names held in a stack, opening each level for writing (creating
 * it if create is set) and returning the last key, or null if some level is missing. Names are
 * popped, so the top of the stack is the first level below root, and the stack ends up empty.
 */
using System.Collections.Generic;
using System.Collections;
using Microsoft.Win32;

namespace com.hp.btb.cee.util
{
    public class RegistryUtil
    {
        public static RegistryKey getLastSubKey(RegistryKey root, Stack keys, bool create)
        {
            RegistryKey parentKey = root;
            RegistryKey childKey = null;
            // An empty stack makes Pop throw InvalidOperationException.
            string subKey = (string)keys.Pop();

            if (keys.Count == 0)
            {
                childKey = getSubKey(parentKey, subKey, create);
            }
            else
            {
                // Intermediate keys are disposed after the recursion returns; only the final key
                // comes back open, and the caller must dispose it.
                using (RegistryKey subKeyP = getSubKey(parentKey, subKey, create))
                {
                    if (subKeyP == null)
                        keys.Clear();
                    else
                        childKey = getLastSubKey(subKeyP, keys, create);
                }
            }
            return childKey;
        }

        public static RegistryKey getSubKey(RegistryKey root, string subKeyStr, bool create)
        {
            RegistryKey subKey = root.OpenSubKey(subKeyStr, true);
            if (subKey == null & create)
                subKey = root.CreateSubKey(subKeyStr);
            return subKey;
        }
    }
}
