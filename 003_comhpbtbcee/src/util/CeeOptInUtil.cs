/*
 * Decides opt-in from two fixed ini files, a system one and a user one. Both must exist, and the
 * Track= value of the more recently written file decides. Any nonzero integer means opted in;
 * zero, a missing Track line or an unparsable value means not.
 */
using System;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;

namespace com.hp.btb.cee.util
{
  class CeeOptInUtil
  {
      private static string m_userOptInPath = @"c:\temp\user.ini";
      private static string m_sysOptInPath = @"c:\temp\system.ini";

      public static bool isUserOptedIn()
      {
          FileInfo fiSys = new FileInfo(m_sysOptInPath);
          FileInfo fiUser = new FileInfo(m_userOptInPath);

          if (!fiSys.Exists || !fiUser.Exists) return false;

          bool bSysOptIn = getOptInFlag(fiSys);
          bool bUserOptIn = getOptInFlag(fiUser);

          bool bResult = false;
          // When both files have the same write time, the user file decides.
          if (fiSys.LastWriteTime > fiUser.LastWriteTime)
          {
              bResult = bSysOptIn;
          } else 
          {
              bResult = bUserOptIn;
          }
          
          return bResult;
      }
      
      private static bool getOptInFlag(FileInfo optInFileInfo)
      {
          bool boptIn = false;
          if (optInFileInfo.Exists)
          {
              using (StreamReader streamReader = optInFileInfo.OpenText())
              {
                  String fileData = null;
                  while ((fileData = streamReader.ReadLine()) != null)
                  {
                      // Only the first line that begins with Track= (case-sensitive) is used.
                      if (fileData.StartsWith("Track="))
                      {
                          break;
                      }
                  }

                  if (fileData != null)
                  {
                      String sTrack = fileData.Substring(("Track=").Length);
                      if (sTrack != null)
                      {
                          try
                          {
                              // "Track=1" gives true and "Track=0" false; "Track=" or "Track=abc"
                              // throws FormatException and gives false.
                              int iTrack = Convert.ToInt32(sTrack);
                              if (iTrack == 0) boptIn = false;
                              else boptIn = true;
                          } catch (Exception)
                          {
                              boptIn = false;
                          }
                      }
                  }
              }
          }

          return boptIn;
      }
  }
}
