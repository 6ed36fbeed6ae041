using System;

namespace SQLSPMapping
{
	/// <devdoc>
	///    <para>Specifies whether the parameter states a output mapping or a input 
	///       mapping.</para>
	/// </devdoc>
	public enum ParamType
	{
		/// <devdoc>
		///    <para>A parameter to be send to the database.</para>
		/// </devdoc>
		input,
		/// <devdoc>
		///    <para>A data since of the database.</para>
		/// </devdoc>
		output,
		/// <summary>
		/// No shown code creates or reads a constant parameter; LoadParameter tags every mapped
		/// parameter as input, including output mappings.
		/// </summary>
		constant


	}
	/// <devdoc>
	/// 	<para> 
	///      Corresponds to the representation of the mapping for a parameter 
	/// 	    from Stored Procedure of the database. Involves the name of the 
	/// 	    parameter, the type of mapping (input or output) and the name of 
	/// 	    the property in Class that state the parameter.
	///	    </para>
	/// </devdoc>
	public class Parameter
	{
		/// <summary>
		/// Name of the stored procedure parameter or result column, taken from the ParameterBD
		/// attribute in the mapping file.
		/// </summary>
		private string parameterBD;
		/// <summary>
		/// Must match a public property name on the persistent type, because it is resolved with
		/// Type.GetProperty.
		/// </summary>
		private string property;
		private ParamType parameterType;

		/// <devdoc>
		///    <para> Return the name of parameter.</para>
		/// </devdoc>
		public string ParameterBD
		{
			get{return this.parameterBD;}
		}

		/// <devdoc>
		///    <para> Return the name Property into Persistent class.</para>
		/// </devdoc>
		public string Property
		{
			get{return this.property;}
		}

		/// <devdoc>
		///    <para> Return the Type of parameter "input" or the "output".</para>
		/// </devdoc>
		public ParamType ParameterType
		{
			get{return this.parameterType;}
		}
		/// <summary>
		/// Values are stored as given and fixed afterwards; nothing is checked here.
		/// </summary>
		public Parameter(string parameterBD,string property,ParamType parameterType) 
		{
			this.parameterBD = parameterBD;
			this.property = property;
			this.parameterType = parameterType;
		}
	}
}
