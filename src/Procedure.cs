using System.Collections;

namespace SQLSPMapping
{
	/// <devdoc>
	/// 	<para> 
	///      Corresponds to the representation of the mapping of a Stored 
	/// 	    Procedure in the database. Involves the Stored Procedure, its 
	/// 	    mapping parameters and other links  information that are necesary 
	/// 	    for his use.
	///	    </para>
	/// </devdoc>
	public class Procedure
	{
		/// <summary>
		/// Filled in mapping-file order, which is the order parameters are added to the command.
		/// </summary>
		private ArrayList inputParameters = new ArrayList();
		/// <summary>
		/// A non-empty list makes PersistenceMgr.Execute run a reader and return rows.
		/// </summary>
		private ArrayList outputParamters = new ArrayList();
		private string method;
		private string storeProcedure;
		/// <summary>
		/// Also the key into the transaction's session table, so procedures with an identical
		/// connection string share one transaction.
		/// </summary>
		private string connection;
		/// <summary>
		/// Passed to Assembly.Load, so it must be an assembly name, not a file path.
		/// </summary>
		private string assemblyConnection;
		/// <summary>
		/// Full type name inside AssemblyConnection; the instance must implement IDbConnection.
		/// </summary>
		private string clsConnection;
		

		/// <devdoc>
		///    <para> Return the collection of input parameters</para>
		/// </devdoc>
		public ArrayList InputParameters 
		{
			get{return inputParameters;}
		}

		/// <devdoc>
		///    <para> Return the collection of output parameters</para>
		/// </devdoc>
		public ArrayList OutputParamters 
		{
			get{return outputParamters;}
		}

		/// <devdoc>
		///    <para> Return the name of method.</para>
		/// </devdoc>
		public string Metodo 
		{
			get{return method;}
		}

		/// <devdoc>
		///    <para> Return the name of store procedure.</para>
		/// </devdoc>
		public string StoreProcedure 
		{
			get{return storeProcedure;}
		}

		/// <devdoc>
		///    <para>Access a internal connection string.</para>
		/// </devdoc>
		public string Connection 
		{
			get{return connection;}
			set{connection=value;}
		}

		/// <devdoc>
		///  <para>Access to connection string.</para>
		/// </devdoc>
		public string AssemblyConnection 
		{
			get{return assemblyConnection;}
			set{assemblyConnection=value;}
		}

		/// <devdoc>
		///  <para>Access to connection string.</para>
		/// </devdoc>
		public string ClsConnection 
		{
			get{return clsConnection;}
			set{clsConnection=value;}
		}

		/// <devdoc>
		///    <para> Constructors of class.</para>
		/// </devdoc>
		public Procedure(string storeProcedure,string method)
		{
			this.storeProcedure	= storeProcedure;
			this.method	= method;
		}
	}
}
