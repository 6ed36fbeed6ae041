using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace SQLSPMapping
{
	/// <devdoc>
	/// 	<para> 
	///      Corresponds to the representation of the mapping for a object 
	/// 	    persistent of the database. Involves the name of the basic Stored 
	/// 	    Procedures  and his mapping parameters to manage the object 
	/// 	    persistent.
	///	    </para>
	/// </devdoc>
	public class Class
	{
		private string name;
		private string querySelect;
		private string connection;
		/// <summary>
		/// Keyed by method name, valued by Procedure.
		/// </summary>
		private Hashtable methods=new Hashtable();
		private ArrayList selectParameters=new ArrayList();

		/// <devdoc>
		///    <para>Return the collection of methods.</para>
		/// </devdoc>
		public Hashtable Methods
		{
			get{return methods;}
		}

		/// <devdoc>
		///    <para>Access to name of the class.</para>
		/// </devdoc>
		public string Name
		{
			get{return name;}
			set{name=value;}
		}

		/// <devdoc>
		///    <para>Access a query of select.</para>
		/// </devdoc>
		public string QuerySelect
		{
			get{return querySelect;}
			set{querySelect=value;}
		}

		/// <devdoc>
		///    <para>Access to string connection.</para>
		/// </devdoc>
		public string Connection 
		{
			get{return connection;}
			set{connection=value;}
		}

		/// <devdoc>
		///    <para>Return the collection of parameters of the query.</para>
		/// </devdoc>
		public ArrayList SelectParameters
		{
			get{return selectParameters;}
			set{selectParameters=value;}
		}

		/// <devdoc>
		///    <para> Constructor of class.</para>
		/// </devdoc>
		public Class(){}

		/// <devdoc>
		///    <para>Builds the select query, replacing the property names in the 
		/// 	  condition by the names of the database parameters.</para>
		/// </devdoc>
		internal string CreateSelect(string condicion)
		{
			// Whole words only, so a property name inside a longer word is left as it is.
			string where = condicion;
			foreach(Parameter p in SelectParameters)
				where = Regex.Replace(where,@"\b"+Regex.Escape(p.Property)+@"\b",p.ParameterBD.Replace("$","$$"));
			// An empty condition still appends " Where ", e.g. "SELECT * FROM T Where ".
			return querySelect + " Where " + where;
		}

	}
}
