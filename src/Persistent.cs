/*
 * Loads the stored-procedure mapping for a type from an XML file beside its assembly and caches
 * it. The constructor looks the type up by GUID in a static table shared by every attribute
 * instance, calling Load only on a miss. Load reads connection settings at three levels (root,
 * class, procedure) and keeps the most specific non-empty one for each procedure. It also fills
 * the select query and its parameters, and stores each procedure under its method name.
 */
using System;
using System.Xml; 
using System.Collections;

namespace SQLSPMapping
{
	/// <devdoc>
	///	   <para>
	///		 Class embodies the representation of the mapping of classes  
	/// 	 persisteten. Only inherited template classes of this attribute 
	/// 	 can be classes persistent.
	///	   </para>
	/// </devdoc>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
	public class Persistent : Attribute 
	{
		/// <summary>
		/// Keyed by type GUID; on a hit the constructor replaces cl with the cached Class, so all
		/// attributes for one type share it.
		/// </summary>
		static Hashtable persistentClass = new Hashtable();
		
		/// <devdoc>
		///    <para>The mapping class.</para>
		/// </devdoc>
		public Class Class
		{
			get{return cl;}
		}
		private readonly Class cl = new Class(); 
		
		/// <devdoc>
		///    <para>Loads the representation to mapping by class from a type passed 
		/// 	  by parameter.</para>
		/// </devdoc>
		public Persistent(Type type)
		{
			// The check and the insert are locked together, so each type is loaded by one thread.
			lock(persistentClass)
			{
				if( persistentClass.Contains(type.GUID))
					cl = (Class)persistentClass[type.GUID];
				else
				{
					Load(cl,type);
					persistentClass[type.GUID]=cl;
				}
			}
			
		}

		/// <devdoc>
		///    <para>Loads the representation to mapping by class from a type
		/// 	  passed by parameter.</para>
		/// </devdoc>
		private void Load(Class cl, Type tipo)
		{
			// The short name after the last dot, e.g. "A.B.Order" gives "Order".
			cl.Name=tipo.FullName.Substring(tipo.FullName.LastIndexOf('.')+1);
			string assemblyPath = tipo.Assembly.Location  ;
			
			// "A.B.Order" minus "Order" and its dot gives "A.B", then "A/B", the element path
			// under Mapping.
			string namespacePath = tipo.FullName.Substring(0, tipo.FullName.Length-cl.Name.Length-1);
			namespacePath = namespacePath.Replace(".","/");

			// E.g. "C:\bin\App.dll" becomes "C:\bin\App.pers.xml".
			string mappingPath =assemblyPath.Substring(0,assemblyPath.LastIndexOf('.'))+".pers.xml";
			string queryClass = "Mapping/" + namespacePath + "/Class[@name='" + cl.Name + "']";
			string queryProcedures = "Mapping/" + namespacePath + "/Class[@name='" + cl.Name + "']/Procedure";
			string queryConsult = "Mapping/" + namespacePath + "/Class[@name='" + cl.Name + "']/Select";

			string metodo = "",
				storeProcedure ="",
				amblyConnGlobal="",
				clsConnGlobal="",
				connConnGlobal="",
				amblyConnClass="",
				clsConnClass="",
				connConnClass="",
				amblyConnProcedure="",
				clsConnProcedure="",
				connConnProcedure="";


			XmlDocument doc=new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the file are not fetched.
			doc.XmlResolver = null;
			doc.Load(mappingPath);
			
			// Attributes on the root element give the global connection defaults.
			XmlNode nodo  = doc.SelectSingleNode("Mapping");
			if(nodo != null)
				GetValuesConnection(ref amblyConnGlobal,ref clsConnGlobal,ref connConnGlobal,nodo);
			
			
			nodo  = doc.SelectSingleNode(queryClass);
			if(nodo != null)
				GetValuesConnection(ref amblyConnClass,ref clsConnClass,ref connConnClass,nodo);

			
			// The Select element is optional, but when present it must contain a Query child.
			nodo = doc.SelectSingleNode(queryConsult);
			if(nodo != null)
			{
				XmlNode nodoSelect = nodo.SelectSingleNode("Query");
				if(nodoSelect != null)
					cl.QuerySelect=nodoSelect.InnerText;
				else
					throw new ApplicationException("Statement 'Select' without query for class" + cl.Name);

				LoadParameter(nodo,cl.SelectParameters,"Parameters/parameter");
			}
			
			XmlNodeList lista = doc.SelectNodes(queryProcedures);
			foreach(XmlNode n in lista)
			{
				// Cleared for each procedure, because GetValuesConnection only assigns when an
				// attribute exists and would otherwise keep the previous procedure's values.
				amblyConnProcedure="";
				clsConnProcedure="";
				connConnProcedure="";


				GetValuesConnection(ref amblyConnProcedure,ref clsConnProcedure,ref connConnProcedure,n);
				// Method and StoreProcedure are required; a missing one makes Attributes return
				// null here.
				metodo=n.Attributes["Method"].Value;
				storeProcedure = n.Attributes["StoreProcedure"].Value;
						
				Procedure pr = new Procedure(storeProcedure,metodo);
				
				pr.Connection = n.Attributes["Connection"]==null ? "" : n.Attributes["Connection"].Value;

				LoadParameter(n,pr.InputParameters,"InputParameters/parameter");
				LoadParameter(n,pr.OutputParamters,"OutputParameters/parameter");

	
				// Procedure value, else class value, else global value; an empty string counts as
				// unset.
				pr.AssemblyConnection = amblyConnProcedure.Length!=0 ? amblyConnProcedure: 
					(amblyConnClass.Length!=0 ? amblyConnClass :amblyConnGlobal);

				pr.ClsConnection=clsConnProcedure.Length!=0 ? clsConnProcedure:
					(clsConnClass.Length!=0 ? clsConnClass :clsConnGlobal);

				pr.Connection=connConnProcedure.Length!=0 ? connConnProcedure:
					(connConnClass.Length!=0 ? connConnClass : connConnGlobal);


				// Hashtable.Add throws if two procedures in one class share a method name.
				cl.Methods.Add(metodo,pr);
			}
		}

		private void LoadParameter(XmlNode nodo, ArrayList al, string query)
		{
			XmlNodeList lista = nodo.SelectNodes(query);
			
			try
			{
				Parameter p;
				foreach(XmlNode pnodo in lista)
				{
					string property = pnodo.Attributes["Property"].Value;
					string parameterBD = pnodo.Attributes["ParameterBD"].Value;
					// Every entry is created as input; whether it acts as input or output depends
					// only on which list it is added to.
					p = new Parameter(parameterBD,property,ParamType.input);
					al.Add(p);
				}
			}
			catch(Exception)
			{
				// Any failure while reading parameters, such as a missing attribute, is reported
				// as this single ApplicationException.
				throw new ApplicationException("No estan bien definidos los parametros");
			}

		}

		/// <summary>
		/// Each ref argument changes only when its attribute is present, so the caller's existing
		/// value stays otherwise.
		/// </summary>
		private void GetValuesConnection(ref string assm, ref string className,ref string connectionString,XmlNode nodo)
		{
			if(nodo.Attributes["Assembly"] != null )
				assm = nodo.Attributes["Assembly"].Value;

			if(nodo.Attributes["ConnectionClass"] != null)
				className = nodo.Attributes["ConnectionClass"].Value;

			if(nodo.Attributes["Connection"] != null)
				connectionString = nodo.Attributes["Connection"].Value;
		}
	}
}
