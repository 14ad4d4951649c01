// Replacement for the Soukoku.ExpressionParser package, which NuGet does not serve here. It holds
// only the members that DataVisibilityCondition calls and hands the evaluation on to NCalc.
using System;
using System.Globalization;

namespace Soukoku.ExpressionParser
{
	/// <summary>
	/// The context an evaluator works in. DataVisibilityCondition puts the provider's values into
	/// the expression itself, so it carries nothing.
	/// </summary>
	public class EvaluationContext
	{
	}

	/// <summary>
	/// Evaluates an expression of numbers, ( ), ==, !=, &lt;, &gt;, &lt;=, &gt;=, !, &amp;&amp;, ||, &amp; and |.
	/// </summary>
	public class Evaluator
	{
		private EvaluationContext context;

		public Evaluator(EvaluationContext context)
		{
			this.context = context;
		}

		/// <summary>
		/// Returns the result as text: "True" or "False" for a comparison or a logical operator, the
		/// number for arithmetic and bit operators. With coerceToBoolean the result is "true" or
		/// "false" as IsTrue reads it.
		/// </summary>
		public ExpressionToken Evaluate(string expression, bool coerceToBoolean)
		{
			object result = new NCalc.Expression(expression).Evaluate();
			ExpressionToken token = new ExpressionToken();
			token.Value = Convert.ToString(result, CultureInfo.InvariantCulture);
			if (coerceToBoolean)
			{
				token.Value = token.IsTrue(token.Value) ? "true" : "false";
			}
			return token;
		}
	}

	/// <summary>
	/// The result of an evaluation.
	/// </summary>
	public class ExpressionToken
	{
		public string Value { get; set; }

		/// <summary>
		/// True for "true" in any case and for a number other than zero.
		/// </summary>
		public bool IsTrue(string value)
		{
			double number;
			if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && number != 0;
		}
	}
}
