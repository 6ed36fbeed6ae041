using System;
using System.Collections;
using MySqlConnector;
using Xunit;

namespace SQLSPMapping.Tests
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

	// Runs against db/setup.sh's database, which the example shares: each row gets a name no other run uses.
	public class PersistenceMgrTests
	{
		private readonly PersistenceMgr mgr = new PersistenceMgr();

		private static string Unique(string label)
		{
			return label + "-" + Guid.NewGuid().ToString("N");
		}

		private ArrayList Add(string name, string email)
		{
			Customer customer = new Customer();
			customer.Name = name;
			customer.Email = email;
			return mgr.Execute(customer, "Add");
		}

		private Customer Find(string name)
		{
			foreach(Customer c in mgr.Execute(new Customer(), "List"))
				if(c.Name == name)
					return c;
			return null;
		}

		// Kills the mapping user's other sessions on the server, as a lost connection would end them.
		private static void KillSessions()
		{
			Procedure add = (Procedure)new Persistent(typeof(Customer)).Class.Methods["Add"];
			using(MySqlConnection con = new MySqlConnection(add.Connection + ";Pooling=false"))
			{
				con.Open();
				MySqlCommand sessions = new MySqlCommand("SELECT id FROM information_schema.processlist WHERE user = SUBSTRING_INDEX(USER(), '@', 1) AND id <> CONNECTION_ID()", con);
				ArrayList ids = new ArrayList();
				using(MySqlDataReader dr = sessions.ExecuteReader())
					while(dr.Read())
						ids.Add(dr.GetInt64(0));
				foreach(long id in ids)
				{
					MySqlCommand kill = new MySqlCommand("KILL @id", con);
					kill.Parameters.AddWithValue("@id", id);
					kill.ExecuteNonQuery();
				}
			}
		}

		[Fact]
		public void AddStoresTheRowAndListReturnsOneObjectPerRow()
		{
			// The mapping allows one pooled connection, so calls that fail must give it back.
			Assert.ThrowsAny<Exception>(() => Add("", null));
			string withEmail = Unique("email"), withoutEmail = Unique("none");
			Assert.Null(Add(withEmail, "ana@example.org"));
			Add(withoutEmail, null);
			Assert.ThrowsAny<Exception>(() => mgr.Execute(new Customer(), "ListNameAsId"));

			Customer first = Find(withEmail), second = Find(withoutEmail);
			Assert.Equal("ana@example.org", first.Email);
			Assert.Null(second.Email);
			Assert.True(first.Id > 0 && second.Id > first.Id);

			// A mapped column that the result lacks leaves its property unset.
			Assert.Contains(mgr.Execute(new Customer(), "ListWithoutPhone").ToArray(), o => ((Customer)o).Name == withEmail && ((Customer)o).Email == null);
		}

		[Fact]
		public void CommitKeepsTheTransactionsRows()
		{
			string first = Unique("commit"), second = Unique("commit"), lost = Unique("lost"), again = Unique("again");
			mgr.BeginTransaction();
			Add(first, null);
			// A failed read leaves the transaction's connection usable.
			Assert.ThrowsAny<Exception>(() => mgr.Execute(new Customer(), "ListNameAsId"));
			Add(second, null);
			mgr.CommitTransaction();

			Assert.NotNull(Find(first));
			Assert.NotNull(Find(second));

			// A Commit that fails ends the transaction, so the thread's next call runs afresh.
			mgr.BeginTransaction();
			Add(lost, null);
			KillSessions();
			Assert.ThrowsAny<Exception>(() => mgr.CommitTransaction());
			Assert.Null(Find(lost));

			// After a nested Rollback and the outer Commit, the same context commits its next transaction,
			// so a later Rollback has nothing left to undo.
			TransactionContext context = TransactionContext.Get();
			context.Begin();
			context.Begin();
			context.Rollback();
			context.Commit();
			context.Begin();
			Add(again, null);
			context.Commit();
			mgr.RollbackTransaction();
			Assert.NotNull(Find(again));
		}

		[Fact]
		public void RollbackDiscardsTheTransactionsRowsAtAnyDepth()
		{
			string failed = Unique("failed"), nested = Unique("nested");
			mgr.BeginTransaction();
			Add(failed, null);
			Assert.ThrowsAny<Exception>(() => Add("", null));
			mgr.RollbackTransaction();
			Assert.Null(Find(failed));

			mgr.BeginTransaction();
			mgr.BeginTransaction();
			Add(nested, null);
			mgr.CommitTransaction();
			mgr.RollbackTransaction();
			Assert.Null(Find(nested));
		}

		[Fact]
		public void ExecuteRejectsAClassWithoutPersistentAndAnUnmappedMethod()
		{
			Assert.Throws<ApplicationException>(() => mgr.Execute(new object(), "Add"));
			Exception e = Assert.Throws<Exception>(() => mgr.Execute(new Customer(), "Remove"));
			Assert.Contains("'Remove'", e.Message);
		}
	}
}
