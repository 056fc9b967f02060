using System;

namespace com.hp.btb.cee.manager
{
	/// <summary>
	/// Summary description for InitException.
	/// </summary>
	public class InitException : ApplicationException
	{
		/// <summary>
		/// Thrown by CEEMENTManager.initialize when the profile or configuration cannot be loaded.
		/// </summary>
		public InitException(string message) : base (message)
		{
		}
	}
}
