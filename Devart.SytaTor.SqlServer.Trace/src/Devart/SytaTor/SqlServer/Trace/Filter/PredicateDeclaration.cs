using System.Text;

namespace Devart.SytaTor.SqlServer.Trace.Filter
{
	/// <summary>
	/// A node of an event filter predicate; it writes its text form.
	/// </summary>
	public interface IPredicateDeclaration
	{
		void ToString(StringBuilder builder);
	}

	public enum PredicateOperatorName
	{
		Not,
		And,
		Or,
		AndNot,
		OrNot
	}
}
