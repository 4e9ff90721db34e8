using System;
using System.Collections.Generic;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM {
	/// <summary>
	/// A node of a compiled expression tree; the type tells which subclass it is.
	/// </summary>
	[Serializable]
	internal abstract class ExprEl {
		public ExprElType type;
	}

	/// <summary>
	/// A literal. Evaluation hands out data itself, so it must never be changed.
	/// </summary>
	[Serializable]
	internal class ExprElConst : ExprEl {
		public Variant data;

		public ExprElConst( Variant value ) {
			type = ExprElType.EXPR_CONST;
			data = value;
		}
	}

	/// <summary>
	/// A location path: steps evaluated left to right from the context node.
	/// </summary>
	[Serializable]
	internal class ExprElPath : ExprEl {
		public List<RefEl> path = new( );

		public ExprElPath( ) {
			type = ExprElType.EXPR_PATH;
		}
	}

	/// <summary>
	/// A function or operator call. nspace and name are kept for user (plugin) functions.
	/// </summary>
	[Serializable]
	internal class ExprElFunc : ExprEl {
		public FuncType ftype;
		public List<ExprEl> args = new( );
		public string nspace = string.Empty;
		public string name = string.Empty;

		public ExprElFunc( FuncType ft ) {
			type = ExprElType.EXPR_FUNC;
			ftype = ft;
		}
	}

	/// <summary>
	/// One step of a path. Axis keywords (root, parent, ...) need nothing but their type.
	/// </summary>
	[Serializable]
	internal class RefEl {
		public RefElType type;

		public RefEl( RefElType rt ) {
			type = rt;
		}
	}

	/// <summary>
	/// A field step; idx is the child position when known, uint.MaxValue otherwise.
	/// </summary>
	[Serializable]
	internal class RefElField : RefEl {
		public string name;
		public uint idx = uint.MaxValue;

		public RefElField( string nm ) : base( RefElType.REF_FIELD ) {
			name = nm;
		}
	}

	/// <summary>
	/// An index or predicate step, x[expr].
	/// </summary>
	[Serializable]
	internal class RefElIndex : RefEl {
		public ExprEl expr;

		public RefElIndex( ExprEl e ) : base( RefElType.REF_INDEX ) {
			expr = e;
		}
	}

	/// <summary>
	/// A function used as a path step, f(x).a or a.f().
	/// </summary>
	[Serializable]
	internal class RefElFunc : RefEl {
		public ExprElFunc func;

		public RefElFunc( ExprElFunc f ) : base( RefElType.REF_FUNC ) {
			func = f;
		}
	}
}
