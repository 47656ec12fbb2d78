using System;
using Devart.SytaTor.SqlServer.Trace;
using Devart.SytaTor.SqlServer.Trace.Filter;
using Devart.SytaTor.SqlServer.Trace.Template;
using Xunit;

namespace SytaTor.Tests
{
	public class PredicateExpressionTests
	{
		private const string Module = "655FD93F-3364-40D5-B2BA-330F7FFB6491";

		private static XmlType Type(string name)
		{
			return new XmlType { Name = name, PackageName = "package0" };
		}

		private static ColumnDefinition Column(string name, string type)
		{
			return new ColumnDefinition(new XmlEventColumn { Name = name, Type = Type(type) });
		}

		private static Comparator BuiltIn(string name)
		{
			return new Comparator(new XmlPredicateComparator { Name = name });
		}

		private static Comparator Qualified(string name, string type)
		{
			return new Comparator(new XmlPredicateComparator { Name = name, PackageName = "sqlserver", ModuleId = Module, Type = Type(type) });
		}

		private static PredicateSource Source(string name, string type)
		{
			return new PredicateSource(new XmlPredicateSource { Name = name, PackageName = "sqlserver", ModuleId = Module, Type = Type(type) });
		}

		[Fact]
		public void WritesValuesOperatorsAndModuleQualifiedNames()
		{
			var expression = new PredicateExpression()
				.AddOperator(PredicateOperatorName.Not)
				.AddPredicate(Column("duration", "uint64"), BuiltIn(">"), 100)
				.AddOperator(PredicateOperatorName.AndNot)
				.AddPredicate(Source("database_name", "unicode_string"), Qualified("equal_i_sql_unicode_string", "unicode_string"), "O'Brien")
				.AddOperator(PredicateOperatorName.Or)
				.AddExpression(new PredicateExpression().AddPredicate(Column("is_system", "boolean"), BuiltIn("="), "True"));

			Assert.Equal("(NOT duration > (100) AND NOT [" + Module + "].sqlserver.equal_i_sql_unicode_string([" + Module
				+ "].sqlserver.database_name,N'O''Brien') OR (is_system = (1)))", expression.ToString());
			// A comparator with a package and no module id is a package function all the same.
			var unqualified = new Comparator(new XmlPredicateComparator { Name = "like_i_sql_unicode_string", PackageName = "sqlserver" });
			Assert.Equal("(sqlserver.like_i_sql_unicode_string(name,N'a%'))",
				new PredicateExpression().AddPredicate(Column("name", "unicode_string"), unqualified, "a%").ToString());
		}

		[Fact]
		public void RefusesItemsOutOfOrder()
		{
			var duration = Column("duration", "uint64");
			Assert.Throws<ArgumentException>(() => new PredicateExpression().AddOperator(PredicateOperatorName.And));
			Assert.Throws<ArgumentException>(() => new PredicateExpression().AddOperator(PredicateOperatorName.Not).AddOperator(PredicateOperatorName.Not));
			Assert.Throws<ArgumentException>(() => new PredicateExpression().AddPredicate(duration, BuiltIn(">"), 1).AddPredicate(duration, BuiltIn("<"), 9));
			Assert.Throws<ArgumentException>(() => new PredicateExpression().AddPredicate(duration, BuiltIn(">"), 1).AddExpression(new PredicateExpression()));
			// A typed comparator takes only a source of a compatible type.
			Assert.Throws<ArgumentException>(() => new PredicateExpression().AddPredicate(duration, Qualified("equal_i_sql_unicode_string", "unicode_string"), "x"));
		}

		[Fact]
		public void LengthLimitLeavesRoomForTheProductsOwnFilter()
		{
			// "(name = N'...')" is 12 characters around the text; the limit is 2538 characters.
			var fits = new PredicateExpression().AddPredicate(Column("name", "unicode_string"), BuiltIn("="), new string('a', 2538 - 12));
			var over = new PredicateExpression().AddPredicate(Column("name", "unicode_string"), BuiltIn("="), new string('a', 2538 - 11));
			Assert.Equal(2538, fits.ToString().Length);
			Assert.False(fits.ExceedsMaxLength());
			Assert.True(over.ExceedsMaxLength());
			Assert.False(new PredicateExpression().ExceedsMaxLength());
		}
	}
}
