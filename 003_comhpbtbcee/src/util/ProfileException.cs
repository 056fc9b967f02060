using System;

namespace com.hp.btb.cee.util
{
	/// <summary>
	/// Summary description for ProfileException.
	/// </summary>
	public class ProfileException : System.ApplicationException
	   {
		   /// <summary>
		   /// Carries only a message, used when reading profile data fails.
		   /// </summary>
		   public ProfileException(string message) : base (message) {}
	   }
}
