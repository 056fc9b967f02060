/*
 * Reads a per-test DWORD under a test registry key and returns true only when it equals 1, which
 * lets a test run force the audio check to fail.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;

namespace TelteVel.Models
{
	class TestHelper
	{
		public static bool ForceFailureForTesting(string regkeyForTesting)
		{
			bool forceFailureForTesting = false;
			if (DebugLog.IsDebug)
			{
				DebugLog.LogDebugMessage("Enter ForceFailureForTesting(regkey = " + regkeyForTesting + "). The Audio Check was forced to fail for testing purposes.");
			}
			try
			{
				string BaseRegKeyHive = "HKEY_LOCAL_MACHINE\\";
				string BaseRegKey = "SOFTWARE\\" + CommonUtils.WOW6432Node + "MellaDor\\HPSATest\\TelteVel";
				object testValue = Registry.GetValue(BaseRegKeyHive + BaseRegKey, regkeyForTesting, null);
				if (testValue != null)
				{
					// The cast expects a DWORD; any other type throws and is caught, so it counts
					// as not forced, as does a missing value or key.
					if ((int)testValue == 1)
					{
						forceFailureForTesting = true;
					}
				}
			}
			catch (Exception e)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception on ForceFailureForTesting() => " + e.Message);
				}
			}
			return forceFailureForTesting;
		}
	}
}
