/*
 * Checks how Persistent reads the mapping for classes that exist only to be mapped. For Levels, it
 * checks the select query and select parameters, and which connection settings a procedure gets:
 * its own, its class's, or the root's through Customer's Add. It also checks that a select without
 * a query, or a parameter without a ParameterBD, makes the constructor throw ApplicationException.
 * Test parallelization is off for the whole assembly.
 */
using System;
using System.Collections;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SQLSPMapping.Tests
{
	// Classes mapped in SQLSPMapping.Tests.pers.xml for the mapping tests alone.
	public class Levels{}
	public class NoQuery{}
	public class NoParameterBD{}

	public class MappingTests
	{
		/// <summary>
		/// Turns each parameter into "Property=ParameterBD" in list order, so a single Equal checks
		/// both the pairs and their order.
		/// </summary>
		private static string[] Pairs(ArrayList parameters)
		{
			ArrayList pairs = new ArrayList();
			foreach(Parameter p in parameters)
				pairs.Add(p.Property + "=" + p.ParameterBD);
			return (string[])pairs.ToArray(typeof(string));
		}

		private static string Settings(Procedure p)
		{
			return p.AssemblyConnection + " " + p.ClsConnection + " " + p.Connection;
		}

		[Fact]
		public void ProcedureSettingsOverClassOverRootAndParametersInFileOrder()
		{
			Class c = new Persistent(typeof(Levels)).Class;
			Assert.Equal("SELECT id, name FROM customer", c.QuerySelect);
			Assert.Equal(new string[]{"Name=name","Id=id"}, Pairs(c.SelectParameters));

			Procedure own = (Procedure)c.Methods["Own"];
			Assert.Equal("levels_own", own.StoreProcedure);
			Assert.Equal("ProcedureLevel ProcedureLevel.Connection procedure level", Settings(own));
			Assert.Equal(new string[]{"Name=p_name","Email=p_email"}, Pairs(own.InputParameters));
			Assert.Equal(new string[]{"Id=id"}, Pairs(own.OutputParamters));

			// Inherited is expected to show only class-level settings, not the procedure level
			// that Own shows.
			Assert.Equal("ClassLevel ClassLevel.Connection class level", Settings((Procedure)c.Methods["Inherited"]));
			Procedure root = (Procedure)new Persistent(typeof(Customer)).Class.Methods["Add"];
			Assert.Equal("MySqlConnector MySqlConnector.MySqlConnection Server=localhost;Database=sqlspmapping;User ID=sqlspmapping;Password=sqlspmapping;Maximum Pool Size=1", Settings(root));
		}

		[Fact]
		public void SelectWithoutQueryAndParameterWithoutParameterBDAreRejected()
		{
			Assert.Throws<ApplicationException>(() => new Persistent(typeof(NoQuery)));
			Assert.Throws<ApplicationException>(() => new Persistent(typeof(NoParameterBD)));
		}
	}
}
