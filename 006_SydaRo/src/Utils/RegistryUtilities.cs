using System.Linq;

namespace SydaRo.Utils
{
    using System.Linq;
    using Microsoft.Win32;

    /// <summary>
    /// Helper utilities for applying operations to the registry
    /// </summary>
    public class RegistryUtilities
    {
        /// <summary>
        /// Helper method to copy a key to a new key and then delete it
        /// </summary>
        /// <param name="parentKey">Key that the sub-key is located under</param>
        /// <param name="subKeyName">Sub-key to copy</param>
        /// <param name="newSubKeyName">Name of the new copied key</param>
        /// <returns>The new copied sub-key</returns>
        public static RegistryKey RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
        {
            // Copies before deleting, so a failed copy leaves the original in place. parentKey
            // must be writable for DeleteSubKeyTree, and the returned key is the open copy, which
            // the caller must close.
            RegistryKey parent = CopyKey(parentKey, subKeyName, newSubKeyName);
            parentKey.DeleteSubKeyTree(subKeyName);
            return parent;
        }

        /// <summary>
        /// Copy a registry key to a new location and name
        /// </summary>
        /// <param name="parentKey">Key that the sub-key is located under</param>
        /// <param name="keyNameToCopy">Sub-key to copy</param>
        /// <param name="newKeyName">Name of the new copied key</param>
        /// <returns>The new copied sub-key</returns>
        public static RegistryKey CopyKey(
            RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            // Create new destination key
            RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName);

            // Open the sourceKey we are copying from
            RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy);
            // If the source key does not exist, OpenSubKey returns null and this call throws after
            // the destination key has already been created.
            RecurseCopyKey(sourceKey, destinationKey, true);
            // Only the source is closed; the destination stays open for the caller.
            sourceKey.Close();
            return destinationKey;
        }

        /// <summary>
        /// Copy all values for a registry key and, optionally, all of its sub-keys and their keys and sub-keys
        /// </summary>
        /// <param name="sourceKey">Key to copy</param>
        /// <param name="destinationKey">New key to copy to</param>
        /// <param name="copySubKeys">Copy all subkeys as well?</param>
        public static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey, bool copySubKeys = true)
        {
            foreach (string valueName in sourceKey.GetValueNames())
            {
                // Each value is written with its original kind so its type is kept; the unnamed
                // default value is included when set.
                object objValue = sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            if (copySubKeys)
            {
                foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
                {
                    using (RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName))
                    {
                        using (RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName))
                        {
                            // Recursion always copies the full subtree; each opened pair is
                            // disposed before the next sibling.
                            RecurseCopyKey(sourceSubKey, destSubKey);
                        }
                    }
                }
            }
        }
    }
}
