using System;
using System.Collections;
using System.Reflection;


namespace SQLSPMapping
{
	/// <devdoc>
	/// 	<para>
	///		 Experts how to persist objects, to bring them back from persistent 
	///		 storage and to provide transaction support.
	///	    </para>
	/// </devdoc>
	public class PersistenceMgr
	{
		/// <devdoc>
		///    <para> Constructor of class.</para>
		/// </devdoc>
		public PersistenceMgr()
		{
		}


		/// <devdoc>
		///    <para> Executes the method described in configuration file into
		/// 	  object passed by parameter.</para>
		/// </devdoc>
		public ArrayList Execute(object objPersistente,string metodo)
		{
			ArrayList result = null;
			// Throws ApplicationException when the type has no Persistent attribute.
			Class c = GetMapClass(objPersistente);

			// Method names are matched case-sensitively against the Method attribute.
			if(!c.Methods.ContainsKey(metodo))
				throw new Exception("Undefined method '" + metodo + "' int the class " + objPersistente.GetType().FullName);
			
			Procedure procedure = (Procedure)c.Methods[metodo];
			TransactionContext context = TransactionContext.Get();

			try
			{
				// Procedures with output mappings return a list of new objects; others return
				// null.
				if(procedure.OutputParamters.Count>0)
					result = context.ExcuteReader(procedure,objPersistente);
				else
					context.Excute(procedure,objPersistente);
			}
			catch(Exception)
			{
				throw;
			}
			return result; 
		}		


		/// <devdoc>
		///    <para>Start a transaction into TransactionContext.</para>
		/// </devdoc>
		public void BeginTransaction()
		{
			// Begin, Commit and Rollback act on the calling thread's context, so they must run on
			// the thread that executes the procedures.
			TransactionContext context = TransactionContext.Get();
			context.Begin();
		}

		/// <devdoc>
		///    <para>Conclude with a transaction into TransactionContext. 
		/// 	</para>
		/// </devdoc>
		public void CommitTransaction()
		{
			TransactionContext context = TransactionContext.Get();
			context.Commit();
		}

		/// <devdoc>
		///    <para>Cancel a transaction into TransactionContext.</para>
		/// </devdoc>
		public void RollbackTransaction()
		{
			TransactionContext context = TransactionContext.Get();
			context.Rollback();
		}

		/// <devdoc>
		///    <para>Return the class mapping determined for object to pass by parameter.</para>
		/// </devdoc>
		private Class GetMapClass(object objPersistente)
		{
			Type t = objPersistente.GetType();
			
			Class c;
			// Inherited attributes are ignored, so a subclass needs its own Persistent attribute.
			object[] atts = t.GetCustomAttributes(typeof(Persistent),false);
			if(atts.Length>0)
				c=((Persistent)atts[0]).Class;
			else
				throw new ApplicationException("Is not Persistent class " + t.Name);

			return c;
		}
	}
}
