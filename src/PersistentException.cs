using System;

namespace SQLSPMapping
{
	/// <devdoc>
	/// 	<para>Used for notifying errors 
	/// 	specific to the mapping process.</para>
	/// </devdoc>
	public class PersistentException : ApplicationException
	{
		/// <summary>
		/// Carries no message or inner exception.
		/// </summary>
		public PersistentException()
		{
		}
	}
}
