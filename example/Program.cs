/*
 * Declares a Customer type with id, name and email fields, marked Persistent, and a Main that
 * drives PersistenceMgr in a fixed order: BeginTransaction, one Execute per argument, then
 * CommitTransaction, or RollbackTransaction with the error printed. The "List" call runs after
 * either outcome.
 */
using System;
using SQLSPMapping;
using Example.Model;

namespace Example.Model
{
	[Persistent(typeof(Customer))]
	public class Customer
	{
		private int id;
		private string name;
		private string email;

		public int Id
		{
			get{return id;}
			set{id=value;}
		}

		public string Name
		{
			get{return name;}
			set{name=value;}
		}

		public string Email
		{
			get{return email;}
			set{email=value;}
		}
	}
}

namespace Example
{
	/// <summary>
	/// Adds one customer per argument ("name" or "name=email") in one transaction, then lists all customers.
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			PersistenceMgr mgr = new PersistenceMgr();
			mgr.BeginTransaction();
			try
			{
				foreach(string arg in args)
				{
					Customer customer = new Customer();
					int equals = arg.IndexOf('=');
					// An argument splits at its first '=': "ana=a@x=y" gives Name "ana" and Email
					// "a@x=y". An argument without '=' keeps all its text as Name and leaves Email
					// null.
					customer.Name = equals < 0 ? arg : arg.Substring(0, equals);
					customer.Email = equals < 0 ? null : arg.Substring(equals + 1);
					mgr.Execute(customer, "Add");
				}
				mgr.CommitTransaction();
			}
			catch(Exception e)
			{
				mgr.RollbackTransaction();
				Console.WriteLine(e.Message);
			}

			foreach(Customer customer in mgr.Execute(new Customer(), "List"))
				Console.WriteLine(customer.Id + "\t" + customer.Name + "\t" + customer.Email);
		}
	}
}
