using System;
using System.Collections;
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

		[Fact]
		public void AddStoresTheRowAndListReturnsOneObjectPerRow()
		{
			string withEmail = Unique("email"), withoutEmail = Unique("none");
			Assert.Null(Add(withEmail, "ana@example.org"));
			Add(withoutEmail, null);

			Customer first = Find(withEmail), second = Find(withoutEmail);
			Assert.Equal("ana@example.org", first.Email);
			Assert.Null(second.Email);
			Assert.True(first.Id > 0 && second.Id > first.Id);
		}

		[Fact]
		public void CommitKeepsTheTransactionsRows()
		{
			string first = Unique("commit"), second = Unique("commit");
			mgr.BeginTransaction();
			Add(first, null);
			Add(second, null);
			mgr.CommitTransaction();

			Assert.NotNull(Find(first));
			Assert.NotNull(Find(second));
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
