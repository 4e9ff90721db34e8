/*
 * Holds the lookup tables and helpers shared by the binary DOM expression code. Operator signs
 * become function kinds, binary item type codes become .NET TypeCode values, and reference and
 * function names map to their kinds. Annotation lookups check the schema item first and fall back
 * to the structure definition only when the item's type is a structure. Every kind that
 * SignToFunction can return has a matching entry in the function table, which also carries an
 * argument count and an optimization flag for each function.
 */
using System;
using Gartalia.DOMUtils;
using Gartalia.Collections;

namespace Gartalia.BinaryDOM
{
  /// <summary>
  /// Internal representation of BinDOM function
  /// </summary>
  internal struct BinDomFunction
  {
    /// <summary>
    /// Name under which the function is listed in the Functions table, such as "op_add" for
    /// FN_PLUS.
    /// </summary>
    public string name;
    public FuncType ftype;
    /// <summary>
    /// Expected argument count; the Functions table uses fixed counts like 1, 2 or 3, 0 for
    /// constants and -1 for a variable count.
    /// </summary>
    public int arguments;
		/// <summary>
		/// In the Functions table, add, multiply, bitwise and logical operators carry OPT_FULL,
		/// while subtract, divide, remainder and shifts carry OPT_LEFT. Choice carries OPT_RIGHT,
		/// and every other entry has OPT_NONE.
		/// </summary>
		public FuncOptimizable opt;

		/// <summary>
		/// Assigns the four fields in parameter order, so table entries read as name, kind,
		/// argument count, optimization flag.
		/// </summary>
		public BinDomFunction(string nm, FuncType ft, int argt, FuncOptimizable o)
    {
      this.name = nm;
      this.ftype = ft;
      this.arguments = argt;
			this.opt = o;
    }
  }

  /// <summary>
  /// Internal representation of BinDOM reference
  /// </summary>
  internal struct BinDomReference
  {
    /// <summary>
    /// Name paired with a reference kind in the References table, such as "parent" for REF_PARENT.
    /// </summary>
    public string name;
    public RefElType reftype;

    public BinDomReference(string nm, RefElType rt)
    {
      this.name = nm;
      this.reftype = rt;
    }
  }

  /// <summary>
  /// Static helpers and tables; BinTypeCode2TypeCode and AnnotationExists are extension methods,
  /// while the other methods are called directly.
  /// </summary>
  internal static class BinSchemaUtils
  {
		/// <summary>
		/// Same text as the name of the "alterview" function entry, which maps to FN_ALTERVIEW.
		/// </summary>
		public const string CONTENT_TYPE = "alterview";
		public const string MIME_TYPE = "mime_type";
		public const string EXTENSION = "extension";
		public const string HELPSTRING = "helpstring";
		public const string POINTER = "pointer";
		public const string DATAHEAP = "dataheap";
    /// <summary>
    /// Value a caller can treat as the implied setting of an annotation that is present without an
    /// explicit value.
    /// </summary>
    public const string DEFAULT_ANNOTATION = "true";
    /// <summary>
    /// Same text as the Functions table uses for no entry; IsAny instead recognizes a multiply node
    /// with no operands.
    /// </summary>
    public const string ARRAY_SIGN = "*";

		/// <summary>
		/// Maps each binary or ternary operator sign to the function kind the evaluator uses. For
		/// example, OP_PLUS gives FN_PLUS (the "op_add" entry) and OPL_AND gives FN_LAND. OP_NOOP
		/// and any sign not listed give FN_TRUE.
		/// </summary>
		public static FuncType SignToFunction(CalcOP sign)
		{
			switch (sign)
			{
				case CalcOP.OP_AND:
					return FuncType.FN_AND;
				case CalcOP.OP_DIV:
					return FuncType.FN_DIV;
				case CalcOP.OP_EQU:
					return FuncType.FN_EQU;
				case CalcOP.OP_LESS:
					return FuncType.FN_LESS;
				case CalcOP.OP_LESS_EQU:
					return FuncType.FN_LESS_EQU;
				case CalcOP.OP_LSHIFT:
					return FuncType.FN_LSHIFT;
				case CalcOP.OP_MINUS:
					return FuncType.FN_MINUS;
				case CalcOP.OP_MORE:
					return FuncType.FN_MORE;
				case CalcOP.OP_MORE_EQU:
					return FuncType.FN_MORE_EQU;
				case CalcOP.OP_MUL:
					return FuncType.FN_MUL;
				case CalcOP.OP_NE:
					return FuncType.FN_NE;
				case CalcOP.OP_OR:
					return FuncType.FN_OR;
				case CalcOP.OP_PLUS:
					return FuncType.FN_PLUS;
				case CalcOP.OP_REM:
					return FuncType.FN_REM;
				case CalcOP.OP_RSHIFT:
					return FuncType.FN_RSHIFT;
				case CalcOP.OP_XOR:
					return FuncType.FN_XOR;
				case CalcOP.OPL_AND:
					return FuncType.FN_LAND;
				case CalcOP.OPL_OR:
					return FuncType.FN_LOR;
				// The ternary '?' sign becomes FN_CHOICE, whose table entry takes 3 arguments:
				// condition and two branches.
				case CalcOP.OPT_QUEST:
					return FuncType.FN_CHOICE;
				case CalcOP.OPT_VARIANT:
					return FuncType.FN_VARIANT;
        case CalcOP.OP_NOOP:
          return FuncType.FN_TRUE;
			}
			// Fallback for enum values not covered by the switch, so an unknown sign evaluates as
			// a constant true rather than throwing.
			return FuncType.FN_TRUE;
		}

    /// <summary>
    /// Converts a binary item code to a .NET TypeCode of the same width and signedness. ITEM_CHAR
    /// and ITEM_WCHAR share Byte and UInt16 with ITEM_U8 and ITEM_U16, so the result alone cannot
    /// tell characters from unsigned integers.
    /// </summary>
    public static TypeCode BinTypeCode2TypeCode(this BinTypeCode code)
    {
      switch (code)
      {
        case BinTypeCode.ITEM_U8:
          return TypeCode.Byte;
        case BinTypeCode.ITEM_S8:
          return TypeCode.SByte;
        case BinTypeCode.ITEM_U16:
          return TypeCode.UInt16;
        case BinTypeCode.ITEM_S16:
          return TypeCode.Int16;
        case BinTypeCode.ITEM_U32:
          return TypeCode.UInt32;
        case BinTypeCode.ITEM_S32:
          return TypeCode.Int32;
        case BinTypeCode.ITEM_U64:
          return TypeCode.UInt64;
        case BinTypeCode.ITEM_S64:
          return TypeCode.Int64;
        case BinTypeCode.ITEM_FLOAT:
          return TypeCode.Single;
        case BinTypeCode.ITEM_DOUBLE:
          return TypeCode.Double;
        case BinTypeCode.ITEM_CHAR:
          return TypeCode.Byte;
        case BinTypeCode.ITEM_WCHAR:
          return TypeCode.UInt16;
        // Structures and any unrecognized code both fall to Int64, the widest signed integer code
        // this method returns.
        case BinTypeCode.ITEM_STRUCT:
					return TypeCode.Int64;
				default:
					return TypeCode.Int64;
      }
    }

    /// <summary>
    /// Returns true only for a function node of kind FN_MUL with zero arguments, a shape no real
    /// product has. A null expression or any other node gives false.
    /// </summary>
    public static bool IsAny(ExprEl expr)
    {
      if (expr != null)
      {
        if (expr.type == ExprElType.EXPR_FUNC)
        {
          // The cast is valid because the node's type was checked as EXPR_FUNC just above.
          ExprElFunc ef = (ExprElFunc)expr;
          if (ef.ftype == FuncType.FN_MUL && ef.args.Count == 0) return true;
        }
      }
      return false;
    }

		/// <summary>
		/// Returns the annotation text from the schema item, or from the structure definition when
		/// the item yields an empty string. Returns string.Empty when info is null or neither
		/// source has a value.
		/// </summary>
		public static string GetAnnotation(IBinSchemaInfo info, string annotation)
    {
      string value = string.Empty;
      if (info != null)
      {
        if (info.SchemaItem != null) value = info.SchemaItem.GetAnnotationValue(annotation);
        // The fallback is taken only when the item's type is ITEM_STRUCT and has a Structure
        // object, so scalar types never consult a second source.
        if (value.Length == 0 && info.SchemaType != null && info.SchemaType.TypeCode == BinTypeCode.ITEM_STRUCT && info.SchemaType.Structure != null)
          value = info.SchemaType.Structure.GetAnnotationValue(annotation);
      }
			return value;
		}

		/// <summary>
		/// Follows the same item-then-structure order as GetAnnotation but tests presence instead
		/// of value. An annotation present on the item with an empty value counts as existing here,
		/// while GetAnnotation would go on to the structure.
		/// </summary>
		public static bool AnnotationExists(this IBinSchemaInfo info, string annotation)
		{
			bool exists = false;
			if (info != null)
			{
				if (info.SchemaItem != null) exists = info.SchemaItem.AnnotationValueExists(annotation);
				if (!exists && info.SchemaType != null && info.SchemaType.TypeCode == BinTypeCode.ITEM_STRUCT && info.SchemaType.Structure != null)
					exists = info.SchemaType.Structure.AnnotationValueExists(annotation);
			}
			return exists;
		}

		/// <summary>
		/// Maps each reference keyword to its RefElType; the table holds 15 entries, each with its
		/// own kind.
		/// </summary>
		public static BinDomReference[] References =
    {
      new BinDomReference("root",RefElType.REF_ROOT),
      new BinDomReference("parent",RefElType.REF_PARENT),
      new BinDomReference("preceding",RefElType.REF_PRECEDING),
      new BinDomReference("following",RefElType.REF_FOLLOWING),
      new BinDomReference("ancestor",RefElType.REF_ANCESTOR),
      new BinDomReference("descendant",RefElType.REF_DESCENDANT),
      new BinDomReference("ancestor_or_self",RefElType.REF_ANCESTOR_OR_SELF),
      new BinDomReference("descendant_or_self",RefElType.REF_DESCENDANT_OR_SELF),
      new BinDomReference("following_sibling",RefElType.REF_FOLLOWING_SIBLING),
      new BinDomReference("preceding_sibling",RefElType.REF_PRECEDING_SIBLING),
      new BinDomReference("first_following_sibling",RefElType.REF_FIRST_FOLLOWING_SIBLING),
      new BinDomReference("last_preceding_sibling",RefElType.REF_LAST_PRECEDING_SIBLING),
      new BinDomReference("child",RefElType.REF_CHILD),
      new BinDomReference("current",RefElType.REF_CURRENT),
      new BinDomReference("context",RefElType.REF_CONTEXT),
    };

    /// <summary>
    /// An arguments count of -1 marks a variable argument count and 0 marks a constant with no
    /// arguments.
    /// </summary>
    public static BinDomFunction[] Functions =
    {
      new BinDomFunction("boolean",FuncType.FN_BOOLEAN,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("number",FuncType.FN_NUMBER,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("string",FuncType.FN_STRING,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("uint8",FuncType.FN_U8,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("int8",FuncType.FN_S8,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("uint16",FuncType.FN_U16,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("int16",FuncType.FN_S16,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("uint32",FuncType.FN_U32,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("int32",FuncType.FN_S32,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("uint64",FuncType.FN_U64,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("int64",FuncType.FN_S64,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("float",FuncType.FN_SINGLE,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("double",FuncType.FN_DOUBLE,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("power",FuncType.FN_POWER,2,FuncOptimizable.OPT_NONE),
      new BinDomFunction("count",FuncType.FN_COUNT,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("sizeof",FuncType.FN_SIZEOF,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("sum",FuncType.FN_SUM,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("name",FuncType.FN_NAME,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("type",FuncType.FN_TYPE,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("array",FuncType.FN_ARRAY,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("arrayof",FuncType.FN_ARRAYOF,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("isarray",FuncType.FN_ISARRAY,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("isstruct",FuncType.FN_ISSTRUCT,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("isscalar",FuncType.FN_ISSCALAR,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("false",FuncType.FN_FALSE,0,FuncOptimizable.OPT_NONE),
      new BinDomFunction("true",FuncType.FN_TRUE,0,FuncOptimizable.OPT_NONE),
      new BinDomFunction("not",FuncType.FN_NOT,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("bitnot",FuncType.FN_BITNOT,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("uminus",FuncType.FN_UMINUS,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("last",FuncType.FN_LAST,0,FuncOptimizable.OPT_NONE),
      new BinDomFunction("position",FuncType.FN_POSITION,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("choice",FuncType.FN_CHOICE,3,FuncOptimizable.OPT_RIGHT),
      new BinDomFunction("variant",FuncType.FN_VARIANT,2,FuncOptimizable.OPT_NONE),
      new BinDomFunction("lookup",FuncType.FN_LOOKUP,2,FuncOptimizable.OPT_NONE),
      new BinDomFunction("index",FuncType.FN_INDEX,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("slice",FuncType.FN_SLICE,3,FuncOptimizable.OPT_NONE),
      new BinDomFunction("alterview",FuncType.FN_ALTERVIEW,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("op_less",FuncType.FN_LESS,2,FuncOptimizable.OPT_NONE),
      new BinDomFunction("op_more",FuncType.FN_MORE,2,FuncOptimizable.OPT_NONE),
      new BinDomFunction("op_less_equ",FuncType.FN_LESS_EQU,2,FuncOptimizable.OPT_NONE),
      new BinDomFunction("op_more_equ",FuncType.FN_MORE_EQU,2,FuncOptimizable.OPT_NONE),
      new BinDomFunction("op_equ",FuncType.FN_EQU,2,FuncOptimizable.OPT_NONE),
      new BinDomFunction("op_ne",FuncType.FN_NE,2,FuncOptimizable.OPT_NONE),
      new BinDomFunction("op_add",FuncType.FN_PLUS,2,FuncOptimizable.OPT_FULL),
      new BinDomFunction("op_sub",FuncType.FN_MINUS,2,FuncOptimizable.OPT_LEFT),
      new BinDomFunction("op_mul",FuncType.FN_MUL,2,FuncOptimizable.OPT_FULL),
      new BinDomFunction("op_div",FuncType.FN_DIV,2,FuncOptimizable.OPT_LEFT),
      new BinDomFunction("op_rem",FuncType.FN_REM,2,FuncOptimizable.OPT_LEFT),
      new BinDomFunction("op_and",FuncType.FN_AND,2,FuncOptimizable.OPT_FULL),
      new BinDomFunction("op_or",FuncType.FN_OR,2,FuncOptimizable.OPT_FULL),
      new BinDomFunction("op_xor",FuncType.FN_XOR,2,FuncOptimizable.OPT_FULL),
      new BinDomFunction("op_lshift",FuncType.FN_LSHIFT,2,FuncOptimizable.OPT_LEFT),
      new BinDomFunction("op_rshift",FuncType.FN_RSHIFT,2,FuncOptimizable.OPT_LEFT),
      new BinDomFunction("op_land",FuncType.FN_LAND,2,FuncOptimizable.OPT_FULL),
      new BinDomFunction("op_lor",FuncType.FN_LOR,2,FuncOptimizable.OPT_FULL),
      new BinDomFunction("iswhitespace",FuncType.FN_ISWS,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("isdigit",FuncType.FN_ISDIGIT,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("isletter",FuncType.FN_ISLETTER,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("isletterordigit",FuncType.FN_ISLETTERORDIGIT,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("ispunctuation",FuncType.FN_ISPUNCTUATION,-1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("toupper",FuncType.FN_TOUPPER,1,FuncOptimizable.OPT_NONE),
      new BinDomFunction("tolower",FuncType.FN_TOLOWER,1,FuncOptimizable.OPT_NONE),
    };
  }
}
