using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

using Soukoku.ExpressionParser;

namespace TalsaLia.component.data
{
	public class DataVisibilityCondition
	{
		private List<string> variableList = new List<string>();   // enthält die anhand der Konfiguration zu ersetzenden Variablen
		private string condition;
		
		public void setCondition(string condition) {
			this.condition = condition;
			
			if ( condition!=null && condition!="") {
				// Only whole words are operators, so a variable such as Sys.COLOR keeps its name.
				condition = replaceWhole(condition, "BITAND", "&");
				condition = replaceWhole(condition, "BITOR", "|");
				condition = replaceWhole(condition, "AND", "&&");
				condition = replaceWhole(condition, "OR", "||");
				
				this.condition = condition;
				
				variableList.Clear();
				
				foreach (string s in condition.Split(new Char [] {' ','(' ,')', '=','!','|','&','<','>'},StringSplitOptions.RemoveEmptyEntries) ) {
					System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[-+]?[0-9]*\.?[0-9]+$"); 
					if ( !regex.IsMatch(s) ) {
						variableList.Add(s);
					}
				}
			}
		}

		/// <summary>
		/// ermittelt, ob das übergebene Element sichtbar bleiben soll oder ausgeblendet
		/// </summary>
		public bool calculate(provider.IDataProvider dataProvider, UIElement uielement) {
			return calculate(dataProvider, uielement.Visibility==Visibility.Visible);
		}		

		/// <summary>
		/// ermittelt, ob das übergebene Element sichtbar bleiben soll oder ausgeblendet
		/// </summary>
		public bool calculate(provider.IDataProvider dataProvider, bool defaultvalue=true) {
			if ( condition!=null && condition!="" ) {
				if ( dataProvider!=null ) {
					Soukoku.ExpressionParser.Evaluator evaluator = new Evaluator(new EvaluationContext());
					
					string expr = condition;
					foreach ( string variable in variableList ) {
						// Whole names only, so Sys.level does not change the start of Sys.levelMax.
						expr = replaceWhole(expr, variable, dataProvider.getValue(variable).ToString());
					}
					
					ExpressionToken result = evaluator.Evaluate(expr, false);
					return result.IsTrue(result.Value);
				}
			}
			
			return defaultvalue;
		}

		/// <summary>
		/// Replaces name where it stands whole, with no letter, digit, underscore or dot beside it.
		/// </summary>
		private static string replaceWhole(string text, string name, string replacement) {
			return Regex.Replace(text, @"(?<![\w.])" + Regex.Escape(name) + @"(?![\w.])", replacement);
		}
	}
}
