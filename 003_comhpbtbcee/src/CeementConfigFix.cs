/*
 * Deletes each user.config file that sits directly inside a subfolder of any folder whose name
 * starts with HPCEE.exe, under the HP_Inc folder in local application data, so those stored
 * settings are dropped. Any I/O or permission error is swallowed, so a run that stops partway ends
 * silently.
 */
using System;
using System.IO;

namespace com.hp.btb.cee
{
    class CeementConfigFix
    {
        public static void FixCeementConfig()
        {
            try
            {
                string profile_folder =
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                            "\\HP_Inc";
                if (!Directory.Exists(profile_folder))
                {
                    return;
                }
                DirectoryInfo ceement_folder = new DirectoryInfo(profile_folder);
                // The wildcard matches any folder name that begins with HPCEE.exe, whatever
                // follows it.
                DirectoryInfo[] ceement_info_folders = ceement_folder.GetDirectories("HPCEE.exe*");
                if ( ceement_info_folders == null || ceement_info_folders.Length == 0) return;
                
                foreach (DirectoryInfo ceement_info_folder in ceement_info_folders)
                {
                    // Only direct subfolders are searched, so a user.config nested deeper is left
                    // in place.
                    DirectoryInfo[] sub_folders = ceement_info_folder.GetDirectories();
                    if (sub_folders == null || sub_folders.Length == 0)
                    {
                        continue;
                    }

                    foreach (DirectoryInfo sub_folder in sub_folders)
                    {
                        string config_path = Path.Combine(sub_folder.FullName, "user.config");
                        if (File.Exists(config_path))
                        {
                            File.Delete(config_path);
                        }
                    }
                }
            }
            catch { }
        }
        
    }
}
