/*
 * Parses a text form into an expression tree by feeding it through the Calculator to a
 * CalcHandler, and keeps the tree together with the original text.
 */
using System;
using System.IO;

namespace Gartalia.BinaryDOM {
	public class BinPathExpression {
		internal ExprEl expression;

		protected BinPathExpression( string form ) {
			Expression = form;
		}
		internal BinPathExpression( ExprEl expr ) {     // for Restrictions
			Expression = String.Empty;
			expression = expr;
		}

		public string Expression { get; private set; }

		public static BinPathExpression Compile( string form ) {
			BinPathExpression bpe = new( form );
			// An empty form is never parsed, so expression stays null.
			if( form.Length > 0 ) {
				Gartalia.DOMUtils.Calculator calc = new( );
				CalcHandler handler = new( );
				handler.Init( );
				using( StringReader reader = new( form ) )
					calc.Parse( reader, handler );
				bpe.expression = handler.GetExpression( );
			}
			return bpe;
		}
	}
}
