using System;
using System.Collections.Generic;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM {
	/// <summary>
	/// Builds an expression tree from the Calculator's callbacks. The root formula, every function
	/// call and every index has a frame of its own with its own operand stack.
	/// </summary>
	internal class CalcHandler : ICalcHandler {
		/// <summary>
		/// One open sub-expression. func is set for a function call (arguments is its count from
		/// BinSchemaUtils.Functions, -1 for any), index for an index.
		/// </summary>
		private class Frame {
			public readonly Stack<ExprEl> operands = new( );
			/// <summary>
			/// The top operand is a path that ended with a period and waits for its next step.
			/// </summary>
			public bool open;
			public ExprElFunc func;
			public int arguments = -1;
			public bool index;
		}

		private readonly Stack<Frame> frames = new( );

		/// <summary>
		/// Drops whatever a previous parse left and opens the root frame.
		/// </summary>
		public void Init( ) {
			frames.Clear( );
			frames.Push( new Frame( ) );
		}

		/// <summary>
		/// The single expression the parse left in the root frame.
		/// </summary>
		public ExprEl GetExpression( ) {
			if( frames.Count != 1 )
				throw Incomplete( );
			return Single( frames.Peek( ) );
		}

		public void AddOperator( CalcOP op ) {
			Frame frame = frames.Peek( );
			if( frame.open )
				throw Misplaced( "." );
			ExprElFunc func;
			if( op == CalcOP.OPT_QUEST ) {
				// "c ? x : y" arrives as c, VARIANT(x, y), QUEST; FN_VARIANT has no evaluator, so
				// both become one FN_CHOICE(c, x, y).
				if( frame.operands.Count < 2 )
					throw Incomplete( );
				ExprEl alt = frame.operands.Pop( );
				if( !IsVariant( alt ) )
					throw Misplaced( "?" );
				func = new ExprElFunc( FuncType.FN_CHOICE );
				func.args.Add( Take( frame ) );
				func.args.AddRange( ( (ExprElFunc)alt ).args );
			} else {
				ExprEl right = Take( frame );
				ExprEl left = Take( frame );
				func = new ExprElFunc( BinSchemaUtils.SignToFunction( op ) );
				func.args.Add( left );
				func.args.Add( right );
			}
			frame.operands.Push( func );
		}

		public void AddOperand( string name, OperandFlags flags ) {
			Frame frame = frames.Peek( );
			Variant value;
			switch( flags ) {
				case OperandFlags.OP_STRING:
					value = new Variant( TypeCode.String );
					value.Assign( name );
					break;
				case OperandFlags.OP_CHAR:
					if( name.Length != 1 )
						throw new CompileException( $"Incorrect character '{name}'" );
					value = new Variant( TypeCode.UInt16 );
					value.Assign( (long)name[ 0 ] );
					value.Convert( TypeCode.UInt16 );
					break;
				default:
					if( !char.IsDigit( name[ 0 ] ) ) {
						AddStep( frame, Step( name ), flags );
						return;
					}
					if( flags == OperandFlags.OP_PERIOD )
						throw Misplaced( "." );
					value = new Variant( );
					try {
						value.ToNumber( name, 0 );
					} catch( Exception ) {
						throw Misplaced( name );
					}
					break;
			}
			if( frame.open )
				throw Misplaced( name );
			frame.operands.Push( new ExprElConst( value ) );
		}

		/// <summary>
		/// The index applies to the operand just added: a path, or a function that becomes the
		/// first step of a path.
		/// </summary>
		public void BeginIndex( ) {
			Frame frame = frames.Peek( );
			if( frame.operands.Count == 0 )
				throw Misplaced( "[" );
			ExprEl target = frame.operands.Peek( );
			if( target.type == ExprElType.EXPR_FUNC && !IsVariant( target ) ) {
				frame.operands.Pop( );
				ExprElPath path = new( );
				path.path.Add( new RefElFunc( (ExprElFunc)target ) );
				frame.operands.Push( path );
			} else if( target.type != ExprElType.EXPR_PATH )
				throw Misplaced( "[" );
			frames.Push( new Frame { index = true } );
		}

		public void EndIndex( OperandFlags flags ) {
			Frame frame = frames.Peek( );
			if( !frame.index )
				throw Misplaced( "]" );
			ExprEl expr = Single( frame );
			frames.Pop( );
			Frame parent = frames.Peek( );
			( (ExprElPath)parent.operands.Peek( ) ).path.Add( new RefElIndex( expr ) );
			parent.open = flags == OperandFlags.OP_PERIOD;
		}

		/// <summary>
		/// A namespace makes a user (plugin) function; otherwise the name must be a built-in one.
		/// </summary>
		public void BeginFunction( string nspace, string name ) {
			Frame frame = new( );
			if( nspace.Length > 0 ) {
				frame.func = new ExprElFunc( FuncType.FN_USER );
				frame.func.nspace = nspace;
			} else {
				int i = Array.FindIndex( BinSchemaUtils.Functions, f => f.name == name );
				if( i < 0 )
					throw new CompileException( $"Unknown function '{name}'" );
				frame.func = new ExprElFunc( BinSchemaUtils.Functions[ i ].ftype );
				frame.arguments = BinSchemaUtils.Functions[ i ].arguments;
			}
			frame.func.name = name;
			frames.Push( frame );
		}

		/// <summary>
		/// The function goes into the open path as a step, starts a path when a period follows it,
		/// or else stands as an operand of its own.
		/// </summary>
		public void EndFunction( OperandFlags flags ) {
			Frame frame = frames.Peek( );
			ExprElFunc func = frame.func;
			if( func == null )
				throw Misplaced( ")" );
			if( frame.operands.Count > 0 )
				func.args.Add( Single( frame ) );
			if( frame.arguments >= 0 && func.args.Count != frame.arguments )
				throw new CompileException( $"Function '{func.name}' takes {frame.arguments} argument(s)" );
			frames.Pop( );
			Frame parent = frames.Peek( );
			if( parent.open )
				( (ExprElPath)parent.operands.Peek( ) ).path.Add( new RefElFunc( func ) );
			else if( flags == OperandFlags.OP_PERIOD ) {
				ExprElPath path = new( );
				path.path.Add( new RefElFunc( func ) );
				parent.operands.Push( path );
			} else
				parent.operands.Push( func );
			parent.open = flags == OperandFlags.OP_PERIOD;
		}

		public void Argument( ) {
			Frame frame = frames.Peek( );
			if( frame.func == null )
				throw Misplaced( "," );
			frame.func.args.Add( Single( frame ) );
		}

		/// <summary>
		/// A navigation keyword or else a field name.
		/// </summary>
		private static RefEl Step( string name ) {
			int i = Array.FindIndex( BinSchemaUtils.References, r => r.name == name );
			if( i >= 0 )
				return new RefEl( BinSchemaUtils.References[ i ].reftype );
			return new RefElField( name );
		}

		/// <summary>
		/// Adds the step to the open path, or starts a new path with it.
		/// </summary>
		private static void AddStep( Frame frame, RefEl step, OperandFlags flags ) {
			if( frame.open )
				( (ExprElPath)frame.operands.Peek( ) ).path.Add( step );
			else {
				ExprElPath path = new( );
				path.path.Add( step );
				frame.operands.Push( path );
			}
			frame.open = flags == OperandFlags.OP_PERIOD;
		}

		/// <summary>
		/// The finished content of a frame, which must be exactly one complete operand.
		/// </summary>
		private static ExprEl Single( Frame frame ) {
			if( frame.open )
				throw Incomplete( );
			if( frame.operands.Count > 1 )
				throw new CompileException( "Operator is missing" );
			return Take( frame );
		}

		/// <summary>
		/// Pops an operand. The "x : y" pair is only allowed as the right side of "?".
		/// </summary>
		private static ExprEl Take( Frame frame ) {
			if( frame.operands.Count == 0 )
				throw Incomplete( );
			ExprEl el = frame.operands.Pop( );
			if( IsVariant( el ) )
				throw Misplaced( ":" );
			return el;
		}

		private static bool IsVariant( ExprEl el ) =>
			el.type == ExprElType.EXPR_FUNC && ( (ExprElFunc)el ).ftype == FuncType.FN_VARIANT;

		private static CompileException Misplaced( string text ) => new( $"Misplaced '{text}'" );

		private static CompileException Incomplete( ) => new( "Formula is not completed" );
	}
}
