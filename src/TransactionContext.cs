using System;
using System.Collections;
using System.Threading;
using System.Reflection;
using System.Data;


namespace SQLSPMapping
{

	/// <devdoc>
	///  Its the manager transaction who is called from the object PersistenceMgr.
	///	</devdoc>
	public class TransactionContext
	{

		/// <summary>
		/// Per-thread contexts keyed by thread hash code; a context is registered only from Begin
		/// until the outermost Commit or Rollback.
		/// </summary>
		internal static readonly Hashtable contexts = new Hashtable();
		
		private int id;
		private Hashtable SessionContext = new Hashtable();
		private bool ActiveContext = false;
		private int depth = 0;
		
		private TransactionContext(){}
	
		/// <devdoc>
		///  Returns the transaction context for the active transaction on the current thread.
		///  </devdoc>
		public static TransactionContext Get()
		{
			int idThread;
			
			// Hash code is the thread key; a context created without Begin is not stored, so each
			// call returns a fresh one.
			idThread = Thread.CurrentThread.GetHashCode();	
			Monitor.Enter(contexts);
		
			TransactionContext c;
			if( !contexts.ContainsKey(idThread) )
			{
				c = new TransactionContext();
				c.id = idThread;
			}
			else
				c = (TransactionContext) contexts[idThread];
			
			Monitor.Exit(contexts);
			return c;
		}

		/// <devdoc>
		/// Begin stars transaction.
		/// </devdoc>
		public void Begin()
		{
			Monitor.Enter(contexts);
			if (!contexts.Contains(id) )
				contexts.Add(id,this);
			Monitor.Exit(contexts);
			// depth counts nested Begin calls; only the outermost Commit really commits.
			ActiveContext = true;
			depth++;
		}

		/// <devdoc>
		/// Returns the result of the transaction.
		/// </devdoc>
		public void Commit()
		{
			// Kept at zero, so a Commit after a Rollback leaves the next Begin at depth one.
			if (depth > 0)
				depth--;
			if (depth == 0)
			{
				ActiveContext=false;

				// verificar que la conexion este activa--------------------
				foreach (IDbTransaction t in SessionContext.Values)
				{
					IDbConnection c=t.Connection;
					// All connections are checked before any commits, so a lost one rolls
					// everything back instead of half-committing.
					if (c.State != ConnectionState.Open)
					{
						Rollback();
						throw new Exception("Dtabase connection to " + c.Database + " is lost");
					}
				}
				foreach (IDbTransaction t in SessionContext.Values)
				{
					IDbConnection c=t.Connection;
					// A failed commit rolls back the transactions not yet committed and ends the context.
					try
					{
						t.Commit();
					}
					catch
					{
						Rollback();
						throw;
					}
					c.Close();
				}
				SessionContext.Clear();
				lock(contexts)
					contexts.Remove(id);
			}
		}
		
		/// <devdoc>
		///	   <para>Reverts any changes and fees to the transaction to zero 
		/// 	to clear it.</para>
		/// </devdoc>
		public void Rollback()
		{
			// Rollback at any nesting level discards the whole transaction; later Commits from
			// outer levels then find nothing to commit.
			depth=0;
			ActiveContext=false;

			foreach (IDbTransaction t in SessionContext.Values)
			{
				IDbConnection c = t.Connection;
				// A failing rollback still closes its connection and does not stop the others.
				try
				{
					t.Rollback();
					c.Close();
				}
				catch
				{
					// A committed transaction has no connection left; a broken one reads Closed but
					// still holds its pooled session until Close.
					if (c != null) 
						c.Close();
				}
			}
			SessionContext.Clear();
			lock(contexts)
				contexts.Remove(id);
		}

//	   Extract the information of a stored procedure.
	


		public ArrayList ExcuteReader(Procedure proc, object persistente)
		{
			// busca una transaccion o SqlConnection+SqlTransaction
			IDbConnection con;
			IDbTransaction tx=null;
			ArrayList ret;

			string connection=proc.Connection;
			string asblyName=proc.AssemblyConnection;
			string clsName=proc.ClsConnection;


			// Reuses the open transaction for this connection string so every call in the
			// transaction runs on it.
			if (SessionContext.Contains(connection) )
			{
				tx = (IDbTransaction)SessionContext[connection];
				con = tx.Connection;
			}
			else
			{
				Assembly assembly = Assembly.Load(asblyName);
				con=(IDbConnection)assembly.CreateInstance(clsName);

				// Outside a transaction the connection is opened per call and closed afterwards.
				if(ActiveContext)
				{
					con.ConnectionString = connection;
					con.Open();
					tx =  con.BeginTransaction();
					SessionContext.Add(connection,tx);	
				}
			}
		
			Type tipo =	persistente.GetType();

			IDataReader dr=null;
			IDbCommand cmd = con.CreateCommand();
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = proc.StoreProcedure;
					
			PropertyInfo p;
			IDbDataParameter par;
			foreach( Parameter pm in proc.InputParameters)
			{
				p = tipo.GetProperty(pm.Property);
				par = cmd.CreateParameter();
				par.ParameterName = pm.ParameterBD;
				// A property missing from the type makes p null and throws NullReferenceException.
				par.Value = p.GetValue(persistente,null);
				cmd.Parameters.Add(par);
			}

			if (tx==null)				
			{
				con.ConnectionString = connection;
				con.Open();
			}
			else
				cmd.Transaction=tx;

			// The reader, and outside a transaction the connection, are closed even when the read fails.
			try
			{
				dr = cmd.ExecuteReader();
				ret =  Populate(dr,persistente,proc.OutputParamters);
			}
			finally
			{
				if (dr!=null)
					dr.Close();
				if (tx==null)				
					con.Close();
			}

			return ret;
		}

		/// <summary>
		/// Same connection lookup as ExcuteReader, but no rows are read.
		/// </summary>
		public void Excute(Procedure proc, object persistente)
		{
			string connection=proc.Connection;
			string asblyName=proc.AssemblyConnection;
			string clsName=proc.ClsConnection;

			// busca una transaccion o SqlConnection+SqlTransaction
			IDbConnection con;
			IDbTransaction tx=null;

			if (SessionContext.Contains(connection) )
			{
				tx = (IDbTransaction)SessionContext[connection];
				con = tx.Connection;
			}
			else
			{
				Assembly assembly = Assembly.Load(asblyName);
				con=(IDbConnection)assembly.CreateInstance(clsName);
				con.ConnectionString = proc.Connection;
							
				if(ActiveContext)
				{
					con.Open();
					tx =  con.BeginTransaction();
					SessionContext.Add(connection,tx);	
				}
			}
		
			Type tipo =	persistente.GetType();

			IDbCommand cmd = con.CreateCommand();
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = proc.StoreProcedure;
					
			PropertyInfo p;
			IDbDataParameter par;
					
			foreach( Parameter pm in proc.InputParameters)
			{
				p = tipo.GetProperty(pm.Property);
				par = cmd.CreateParameter();
				par.ParameterName = pm.ParameterBD;
				par.Value = p.GetValue(persistente,null);
				cmd.Parameters.Add(par);
			}

			if (tx==null)
				con.Open();
			else
				cmd.Transaction=tx;
			try
			{
				cmd.ExecuteNonQuery();
			}
			finally
			{
				if (tx==null)
					con.Close();
			}
		}

		/*	 Fill a object persistent with datastore contain from the database*/ 
		// input: la siguiente row a mapear, el objeto a llenar y la lista de salida
		private ArrayList Populate(IDataReader dr, object objPersistente, ArrayList outputMapping)
		{   
			ArrayList list = new ArrayList(); 
			Type tPersistente = objPersistente.GetType();

			// Each row produces a new instance of the argument's type, which needs a public
			// parameterless constructor; the argument itself is never filled.
			while (dr.Read())
			{
				object objetoInstance = Activator.CreateInstance(tPersistente);
				foreach (Parameter pm in outputMapping)
				{	
					PropertyInfo p = tPersistente.GetProperty(pm.Property) ;
					// verificar si esta el campo en el resultado de la consulta
					int ordinal;
					try
					{
						ordinal = dr.GetOrdinal(pm.ParameterBD);
					}
					catch (IndexOutOfRangeException)
					{
						ordinal = -1;
					}
					if (ordinal!=-1)
					{
						object  o = dr[pm.ParameterBD];
						// DBNull columns leave the property at its default value.
						if (!(o is DBNull))
							p.SetValue(objetoInstance,Convert.ChangeType(o,p.PropertyType),null);
					}
				}
				list.Add(objetoInstance);
			}
			return list;
		}
	}
}
