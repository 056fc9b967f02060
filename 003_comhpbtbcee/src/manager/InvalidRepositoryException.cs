using System;

namespace com.hp.btb.cee.manager
{
	/// <summary>
	/// Summary description for InvalidRepositoryException.
	/// </summary>
	public class InvalidRepositoryException : ApplicationException
	{
		/// <summary>
		/// Thrown by the Repository constructor when the path cannot be turned into a directory.
		/// </summary>
		public InvalidRepositoryException(string message) : base(message)
		{
		}
	}
}
