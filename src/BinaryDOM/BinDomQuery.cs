using Gartalia.DOMUtils;
using System;
using System.Collections.Generic;
using Gartalia.BinaryDOM.Plugins;
using System.Linq;
using System.Text;

namespace Gartalia.BinaryDOM
{
  /// <summary>
  /// BinaryDOM XPath-based querying engine.
  /// </summary>
  class BinDomQuery
  {
    /// <summary>
    /// Array of references.
    /// </summary>
    private readonly RefHandler[] references;

    /// <summary>
    /// Array of node functions.
    /// </summary>
    private readonly FuncHandlerNode[] functions_n;

    /// <summary>
    /// Array of variant functions.
    /// </summary>
    private readonly FuncHandlerVariant[] functions_v;

    /// <summary>
    /// Predicate position.
    /// </summary>
    private long position;

    /// <summary>
    /// Predicate size.
    /// </summary>
    private long context_size;

    /// <summary>
    /// Context node.
    /// </summary>
    private BinNode context_node;

    /// <summary>
    /// Initial node.
    /// </summary>
    private BinNode initial_node;

    /// <summary>
    /// Predicate indexes.
    /// </summary>
    private readonly Stack<long> indexes;

    /// <summary>
    /// Number of reference handlers.
    /// </summary>
    private const int MAX_REFTYPES = 100;

    /// <summary>
    /// Number of variant function handlers.
    /// </summary>
    private const int MAX_VARFUNCS = 100;

    /// <summary>
    /// Number of node function handlers.
    /// </summary>
    private const int MAX_NODEFUNCS = 100;

    /// <summary>
    /// Function handler delegate. Works with node functions.
    /// </summary>
    /// <param name="args">Parameter expressions.</param>
    /// <returns>Function result.</returns>
    private delegate BinNode FuncHandlerNode(List<ExprEl> args);

    /// <summary>
    /// Function handler delegate. Works with variant functions.
    /// </summary>
    /// <param name="args">Parameter expressions.</param>
    /// <returns>Function result.</returns>
    private delegate Variant FuncHandlerVariant(List<ExprEl> args);

    /// <summary>
    /// Reference handler delegate.
    /// </summary>
    /// <param name="iter">Iterated node.</param>
    /// <param name="el">Path element.</param>
    /// <returns>Result node.</returns>
    private delegate BinNode RefHandler(BinNode iter, RefEl el);

    /// <summary>
    /// Constructor of XPath query engine.
    /// </summary>
    public BinDomQuery()
    {
      // initialize array of reference handlers
      references = new RefHandler[MAX_REFTYPES];

      // initialize reference handlers list
      references[(int)RefElType.REF_ROOT] = FindRoot;
      // Each handler sits at the slot whose index is its RefElType value. A RefElType with no
      // handler leaves a null slot, and FindByPath would then throw NullReferenceException when it
      // invokes it. Every enum value used in paths must stay below MAX_REFTYPES.
      references[(int)RefElType.REF_PARENT] = FindParent;
      references[(int)RefElType.REF_PRECEDING] = FindPreceding;
      references[(int)RefElType.REF_FOLLOWING] = FindFollowing;
      references[(int)RefElType.REF_ANCESTOR] = FindAncestor;
      references[(int)RefElType.REF_DESCENDANT] = FindDescendant;
      references[(int)RefElType.REF_ANCESTOR_OR_SELF] = FindAncestorOrSelf;
      references[(int)RefElType.REF_DESCENDANT_OR_SELF] = FindDescendantOrSelf;
      references[(int)RefElType.REF_FOLLOWING_SIBLING] = FindFollowingSibling;
      references[(int)RefElType.REF_PRECEDING_SIBLING] = FindPrecedingSibling;
      references[(int)RefElType.REF_FIRST_FOLLOWING_SIBLING] = FindFirstFollowingSibling;
      references[(int)RefElType.REF_LAST_PRECEDING_SIBLING] = FindLastPrecedingSibling;
      references[(int)RefElType.REF_CHILD] = FindChild;
      references[(int)RefElType.REF_CURRENT] = FindCurrent;
      references[(int)RefElType.REF_CONTEXT] = FindContext;
      references[(int)RefElType.REF_FIELD] = FindField;
      references[(int)RefElType.REF_INDEX] = FindIndex;
      references[(int)RefElType.REF_FUNC] = FindFunction;

      // initialize array of variant functions
      functions_v = new FuncHandlerVariant[MAX_VARFUNCS];

      // initialize functions list
      functions_v[(int)FuncType.FN_BOOLEAN] = FnBoolean;
      // Variant functions are indexed directly by FuncType value. CallFunction routes any ftype
      // below MAX_VARFUNCS here, so every variant FuncType must be less than 100.
      functions_v[(int)FuncType.FN_NUMBER] = FnNumber;
      functions_v[(int)FuncType.FN_STRING] = FnString;
      functions_v[(int)FuncType.FN_U8] = FnU8;
      functions_v[(int)FuncType.FN_S8] = FnS8;
      functions_v[(int)FuncType.FN_U16] = FnU16;
      functions_v[(int)FuncType.FN_S16] = FnS16;
      functions_v[(int)FuncType.FN_U32] = FnU32;
      functions_v[(int)FuncType.FN_S32] = FnS32;
      functions_v[(int)FuncType.FN_U64] = FnU64;
      functions_v[(int)FuncType.FN_S64] = FnS64;
      functions_v[(int)FuncType.FN_SINGLE] = FnSingle;
      functions_v[(int)FuncType.FN_DOUBLE] = FnDouble;
      functions_v[(int)FuncType.FN_POWER] = FnPower;
      functions_v[(int)FuncType.FN_SUM] = FnSum;
      functions_v[(int)FuncType.FN_NAME] = FnName;
      functions_v[(int)FuncType.FN_TYPE] = FnType;
      functions_v[(int)FuncType.FN_ARRAYOF] = FnArrayOf;
      functions_v[(int)FuncType.FN_ISARRAY] = FnIsArray;
      functions_v[(int)FuncType.FN_ISSTRUCT] = FnIsRecord;
      functions_v[(int)FuncType.FN_ISSCALAR] = FnIsScalar;
      functions_v[(int)FuncType.FN_FALSE] = FnFalse;
      functions_v[(int)FuncType.FN_TRUE] = FnTrue;
      functions_v[(int)FuncType.FN_NOT] = FnNot;
      functions_v[(int)FuncType.FN_BITNOT] = FnBitnot;
      functions_v[(int)FuncType.FN_UMINUS] = FnUminus;
      functions_v[(int)FuncType.FN_LAST] = FnLast;
      functions_v[(int)FuncType.FN_POSITION] = FnPosition;
      functions_v[(int)FuncType.FN_SIZEOF] = FnSizeof;
      functions_v[(int)FuncType.FN_COUNT] = FnCount;
      functions_v[(int)FuncType.FN_LOOKUP] = FnLookup;
      functions_v[(int)FuncType.FN_INDEX] = FnIndex;

      functions_v[(int)FuncType.FN_DIV] = FnOpDiv;
      functions_v[(int)FuncType.FN_EQU] = FnOpEqu;
      functions_v[(int)FuncType.FN_LAND] = FnOpLAnd;
      functions_v[(int)FuncType.FN_LESS] = FnOpLess;
      functions_v[(int)FuncType.FN_LESS_EQU] = FnOpLessEqu;
      functions_v[(int)FuncType.FN_LOR] = FnOpLOr;
      functions_v[(int)FuncType.FN_LSHIFT] = FnOpLShift;
      functions_v[(int)FuncType.FN_MINUS] = FnOpMinus;
      functions_v[(int)FuncType.FN_MORE] = FnOpMore;
      functions_v[(int)FuncType.FN_MORE_EQU] = FnOpMoreEqu;
      functions_v[(int)FuncType.FN_MUL] = FnOpMul;
      functions_v[(int)FuncType.FN_NE] = FnOpNe;
      functions_v[(int)FuncType.FN_PLUS] = FnOpPlus;
      functions_v[(int)FuncType.FN_REM] = FnOpRem;
      functions_v[(int)FuncType.FN_RSHIFT] = FnOpRShift;
      functions_v[(int)FuncType.FN_XOR] = FnOpXor;

      functions_v[(int)FuncType.FN_ISWS] = FnIsWhitespace;
      functions_v[(int)FuncType.FN_ISDIGIT] = FnIsDigit;
      functions_v[(int)FuncType.FN_ISLETTER] = FnIsLetter;
      functions_v[(int)FuncType.FN_ISLETTERORDIGIT] = FnIsLetterOrDigit;
      functions_v[(int)FuncType.FN_ISPUNCTUATION] = FnIsPunctuation;
      functions_v[(int)FuncType.FN_TOUPPER] = FnToUpper;
      functions_v[(int)FuncType.FN_TOLOWER] = FnToLower;

      // initialize array of node functions
      functions_n = new FuncHandlerNode[MAX_NODEFUNCS];

      // initialize functions list
      functions_n[(int)FuncType.FN_ARRAY - MAX_VARFUNCS] = FnArray;
      functions_n[(int)FuncType.FN_CHOICE - MAX_VARFUNCS] = FnChoice;
      functions_n[(int)FuncType.FN_SLICE - MAX_VARFUNCS] = FnSlice;
      functions_n[(int)FuncType.FN_ALTERVIEW - MAX_VARFUNCS] = FnAlterview;

      functions_n[(int)FuncType.FN_AND - MAX_VARFUNCS] = FnOpAnd;
      functions_n[(int)FuncType.FN_OR - MAX_VARFUNCS] = FnOpOr;

      // construct predicate index stack
      indexes = new Stack<long>();
    }

    /// <summary>
    /// Enable/disable dependencies detection while evaluating XPath query.
    /// </summary>
    public bool DetectDependencies { get; set; }

    /// <summary>
    /// Evaluate XPath expression.
    /// </summary>
    /// <param name="obj">Node to query.</param>
    /// <param name="expr">Expression to evaluate.</param>
    /// <returns>Calculated expression value.</returns>
    public BinNode Query(BinNode obj, BinPathExpression expr)
    {
      // init context
      context_size = 1;
      // Query resets position and size on every call. context_node and initial_node both start at
      // the queried node, so "current" and "context" references agree until a predicate changes
      // context_node.
      position = 0;
      context_node = obj;
      initial_node = obj;

      // The engine keeps evaluation state in fields, so one instance must not run two queries at
      // the same time or re-enter Query from a handler.
      return Calculate(expr.expression);
    }

    /// <summary>
    /// Evaluate XPath expression and convert it to <see cref="BinNode"/> type.
    /// </summary>
    /// <param name="obj">Node to query.</param>
    /// <param name="expr">Expression to evaluate.</param>
    /// <returns>Calculated expression value in <see cref="BinNode"/> type.</returns>
    public BinNode QueryToNode(BinNode obj, BinPathExpression expr)
    {
      // evaluate expression
      BinNode node = Query(obj, expr);

      // convert result to node
      if(node.NodeType == BinNodeType.COLLECTION)
      {
        // cast collection
        BinNodeCollection coll = (BinNodeCollection)node;

        // need first item only
        return coll.Count > 0 ? coll.ChildNodes.First.Value : null;
      }

      // simply return evaluated node
      return node;
    }

    /// <summary>
    /// Evaluate XPath expression and convert it to integer value.
    /// </summary>
    /// <param name="obj">Node to query.</param>
    /// <param name="expr">Expression to evaluate.</param>
    /// <returns>Calculated expression value in integer type.</returns>
    public long QueryToNumber(BinNode obj, BinPathExpression expr)
    {
      BinNode res = Query(obj, expr);
      // A collection with more than one item is converted to its item count, not to a value. For
      // example, a three-node result gives 3.
      return (long)ConvertToIntegerVariant(res);
    }

    /// <summary>
    /// Evaluate XPath expression and convert it to logical value.
    /// </summary>
    /// <param name="obj">Node to query.</param>
    /// <param name="expr">Expression to evaluate.</param>
    /// <returns>Calculated expression value in logical type.</returns>
    public bool QueryToBool(BinNode obj, BinPathExpression expr)
    {
      BinNode res = Query(obj, expr);
      // The same count rule applies here. A multi-item collection converts to a count first, then
      // to Boolean.
      return (bool)ConvertToTypedVariant(res, TypeCode.Boolean);
    }

    /// <summary>
    /// Evaluate XPath expression and convert it to .NET object.
    /// </summary>
    /// <param name="obj">Node to query.</param>
    /// <param name="expr">Expression to evaluate.</param>
    /// <returns>Calculated expression value in .NET object type.</returns>
    public object QueryToObject(BinNode obj, BinPathExpression expr)
    {
      // evaluate expression
      BinNode node = Query(obj, expr);

      // convert result to object
      switch(node.NodeType)
      {
        case BinNodeType.CALCVALUE:
          return ((BinValueCalculated)node).Value;
        case BinNodeType.COLLECTION:
          // For collections the raw child list is returned, not the collection node.
          return ((BinNodeCollection)node).ChildNodes;
        default:
          return node;
      }
    }

    /// <summary>
    /// Start new predicate context.
    /// </summary>
    public void StartIndex()
    {
      // save index for the current predicate
      indexes.Push(Index);

      // initialize index of the new predicate
      Index = 0;
    }

    /// <summary>
    /// Finish current predicate context.
    /// </summary>
    public void EndIndex()
    {
      // restore index of the previous predicate
      Index = indexes.Pop();
    }

    /// <summary>
    /// Current node index.
    /// </summary>
    public long Index { get; set; }

    /// <summary>
    /// Check whether object contains string which allows to return it
    /// as <c>Variant(String)</c> type.
    /// </summary>
    /// <param name="obj">Context node object.</param>
    /// <returns>Result of the check.</returns>
    private static bool IsStringableObject(BinNode obj)
    {
      switch(obj.NodeType)
      {
        case BinNodeType.VALUE:
        case BinNodeType.CALCVALUE:
          {
            // Only string-typed values count here. A numeric value whose content looks like text
            // still takes the numeric path in the comparison and plus operators.
            if(((BinValue)obj).VarType == TypeCode.String)
              return true;
          }
          break;
        case BinNodeType.VALUEARRAY:
          {
            // cast array
            BinValueArray arr = (BinValueArray)obj;

            // obtain schema for array items
            IBinSchemaInfo schema = arr.SchemaInfo;

            // Arrays without schema type information are never treated as strings, even if they
            // hold character data.
            if(schema != null && schema.SchemaType != null)
            {
              switch(schema.SchemaType.TypeCode)
              {
                case BinTypeCode.ITEM_CHAR:
                case BinTypeCode.ITEM_WCHAR:
                  return true;
              }
            }
          }
          break;
      }

      return false;
    }

    /// <summary>
    /// Check whether both objects contain strings which allow
    /// to return them as <c>Variant(String)</c> type.
    /// </summary>
    /// <param name="obj1">First context node object.</param>
    /// <param name="obj2">Second context node object.</param>
    /// <returns>Result of the check.</returns>
    private static bool IsStringableContext(BinNode obj1, BinNode obj2)
    {
      return IsStringableObject(obj1) && IsStringableObject(obj2);
    }

    /// <summary>
    /// Check whether both objects are collections of <c>BinNode</c>s.
    /// </summary>
    /// <param name="obj1">First context node object.</param>
    /// <param name="obj2">Second context node object.</param>
    /// <returns>Result of the check.</returns>
    private static bool IsCollectionContext(BinNode obj1, BinNode obj2)
    {
      return obj1.NodeType == BinNodeType.COLLECTION && obj2.NodeType == BinNodeType.COLLECTION;
    }

    /// <summary>
    /// Convert any node type to <c>Variant</c>.
    /// </summary>
    /// <param name="obj">Source object to convert.</param>
    /// <returns>Converted variant value.</returns>
    private static Variant ConvertToVariant(BinNode obj)
    {
      // storage object indicator is ignored
      // The discard is acceptable only because no caller of this overload mutates the result. The
      // returned Variant may be the node's own value object.
      return ConvertToVariant(obj, out _);
    }

    /// <summary>
    /// Convert any node type to <c>Variant</c>.
    /// </summary>
    /// <param name="obj">Source object to convert.</param>
    /// <param name="created">Whether the storage object was created or not.</param>
    /// <returns>Converted variant value.</returns>
    private static Variant ConvertToVariant(BinNode obj, out bool created)
    {
      Variant result;

      switch(obj.NodeType)
      {
        case BinNodeType.VALUE:
        case BinNodeType.CALCVALUE:
          {
            // This hands back the node's own Variant, not a copy. created = false tells callers
            // they must clone it before calling Convert, or the stored node value would be changed
            // in place.
            result = ((BinValue)obj).Value;
            created = false;
          }
          break;
        default:
          {
            created = true;
            switch(obj.NodeType)
            {
              case BinNodeType.COLLECTION:
                {
                  // A one-item collection is unwrapped recursively, so its created flag comes from
                  // the inner node. Any other collection size falls through to the count.
                  if(obj.Count == 1)
                  {
                    return ConvertToVariant(((BinNodeCollection)obj).ChildNodes.First.Value, out created);
                  }
                }
                break;
              case BinNodeType.VALUEARRAY:
                {
                  // cast array
                  BinValueArray arr = (BinValueArray)obj;

                  // obtain schema for array items
                  IBinSchemaInfo schema = arr.SchemaInfo;

                  if(schema != null && schema.SchemaType != null)
                  {
                    switch(schema.SchemaType.TypeCode)
                    {
                      case BinTypeCode.ITEM_CHAR:
                        {
                          // construct string
                          StringBuilder sb = new StringBuilder();

                          for(int i = 0; i < arr.Count; ++i)
                          {
                            // obtain item value
                            Variant item = arr.GetValue(i);

                            // Each ITEM_CHAR element is narrowed to a byte and widened to a char,
                            // so bytes 0 to 255 map one-to-one to code points U+0000 to U+00FF. No
                            // code page is applied.
                            sb.Append((char)(byte)item);
                          }

                          result = new Variant(TypeCode.String);
                          result.Assign(sb.ToString());

                          return result;
                        }
                      case BinTypeCode.ITEM_WCHAR:
                        {
                          // construct string
                          StringBuilder sb = new StringBuilder();

                          for(int i = 0; i < arr.Count; ++i)
                          {
                            // obtain item value
                            Variant item = arr.GetValue(i);

                            // ITEM_WCHAR elements are treated as single UTF-16 code units.
                            // Surrogate pairs are appended unit by unit and are not validated.
                            sb.Append((char)(ushort)item);
                          }

                          result = new Variant(TypeCode.String);
                          result.Assign(sb.ToString());

                          return result;
                        }
                    }
                  }
                }
                break;
            }
            // if not - convert object to count
            result = new Variant(TypeCode.Int64);
            // Structs, documents, non-character arrays and multi-item collections all convert to
            // their child count. An empty collection gives 0, and 0 becomes false when converted
            // to Boolean.
            result.Assign(obj.Count);
          }
          break;
      }
      return result;
    }

    /// <summary>
    /// Convert any node type to <c>Variant</c> of specified type.
    /// </summary>
    /// <param name="obj">Source object to convert.</param>
    /// <param name="req_type">Required result type.</param>
    /// <returns>Converted variant value.</returns>
    private static Variant ConvertToTypedVariant(BinNode obj, TypeCode req_type)
    {
      // Every conversion helper below follows one rule. A result with created = false belongs to a
      // node or a constant and is cloned before Convert. Only a freshly made Variant is converted
      // in place.
      Variant result = ConvertToVariant(obj, out bool created);

      if(result.VarType != req_type)
      {
        if(created)
          result.Convert(req_type);
        else
        {
          // construct new object
          Variant converted = new Variant(result);
          converted.Convert(req_type);

          return converted;
        }
      }

      return result;
    }

    /// <summary>
    /// Convert any node type to <c>Variant</c> numeric type.
    /// </summary>
    /// <param name="obj">Source object to convert.</param>
    /// <returns>Converted variant value.</returns>
    private static Variant ConvertToNumberVariant(BinNode obj)
    {
      Variant result = ConvertToVariant(obj, out bool created);

      // Only strings and Booleans are forced to Int64. Floating-point and other integer types are
      // kept as they are, so arithmetic keeps the operand's own type.
      switch(result.VarType)
      {
        case TypeCode.String:
        case TypeCode.Boolean:
          {
            if(created)
              result.Convert(TypeCode.Int64);
            else
            {
              // construct new object
              Variant converted = new Variant(result);
              converted.Convert(TypeCode.Int64);

              return converted;
            }
          }
          break;
      }

      return result;
    }

    /// <summary>
    /// Convert any node type to <c>Variant</c> integer type.
    /// </summary>
    /// <param name="obj">Source object to convert.</param>
    /// <returns>Converted variant value.</returns>
    private static Variant ConvertToIntegerVariant(BinNode obj)
    {
      Variant result = ConvertToVariant(obj, out bool created);

      // Unlike the number conversion, floating-point values are also forced to Int64 here. This is
      // why remainder, shift and index operands are always integral.
      switch(result.VarType)
      {
        case TypeCode.String:
        case TypeCode.Boolean:
        case TypeCode.Single:
        case TypeCode.Double:
          {
            if(created)
              result.Convert(TypeCode.Int64);
            else
            {
              // construct new object
              Variant converted = new Variant(result);
              converted.Convert(TypeCode.Int64);

              return converted;
            }
          }
          break;
      }

      return result;
    }

    /// <summary>
    /// Convert any node type to <c>Variant</c> unsigned integer type.
    /// </summary>
    /// <param name="obj">Source object to convert.</param>
    /// <returns>Converted variant value.</returns>
    private static Variant ConvertToUIntegerVariant(BinNode obj)
    {
      Variant result = ConvertToVariant(obj, out bool created);

      // Values that are already unsigned pass through with their width. Everything else, including
      // signed integers, is converted to UInt64. The bitwise operators work on these values.
      switch(result.VarType)
      {
        case TypeCode.Byte:
        case TypeCode.UInt16:
        case TypeCode.UInt32:
        case TypeCode.UInt64:
          break;
        default:
          {
            if(created)
              result.Convert(TypeCode.UInt64);
            else
            {
              // construct new object
              Variant converted = new Variant(result);
              converted.Convert(TypeCode.UInt64);

              return converted;
            }
          }
          break;
      }

      return result;
    }

    /// <summary>
    /// Intersect collections.
    /// </summary>
    /// <param name="op1">1st operand collection.</param>
    /// <param name="op2">2nd operand collection.</param>
    /// <returns>New collection which contains intersection of specified collections.</returns>
    private static BinNodeCollection IntersectCollections(BinNodeCollection op1, BinNodeCollection op2)
    {
      // This is O(n*m) reference comparison. The result keeps op1's order, and an op1 node that
      // appears twice in op1 is added twice.
      BinNodeCollection new_coll = new BinNodeCollection();

      foreach(BinNode node1 in op1)
      {
        foreach(BinNode node2 in op2)
        {
          // Equality here is reference identity of nodes, assuming BinNode does not overload ==.
          // Two nodes with equal values but different positions do not match.
          if(node1 == node2)
          {
            // both nodes are equal - unite them
            new_coll.ChildNodes.AddLast(node2);
            break;
          }
        }
      }

      return new_coll;
    }

    /// <summary>
    /// Unite collections.
    /// </summary>
    /// <param name="op1">1st operand collection.</param>
    /// <param name="op2">2nd operand collection.</param>
    /// <returns>New collection which contains union of specified collections.</returns>
    private static BinNodeCollection UniteCollections(BinNodeCollection op1, BinNodeCollection op2)
    {
      BinNodeCollection new_coll = new BinNodeCollection();

      // add 1st operand nodes
      foreach(BinNode node in op1)
        new_coll.ChildNodes.AddLast(node);

      // add 2nd operand nodes
      foreach(BinNode node in op2)
        new_coll.AddUnique(node);

      return new_coll;
    }

    /// <summary>
    /// Evaluate XPath expression and convert it to <c>Variant</c> of specified type.
    /// </summary>
    /// <param name="expr">Expression to evaluate.</param>
    /// <param name="req_type">Required result type.</param>
    /// <returns>Calculated expression value in <c>Variant</c> type.</returns>
    private Variant CalculateToTypedVariant(ExprEl expr, TypeCode req_type)
    {
      // The Calculate* helpers repeat the Convert* rules. The difference is that constants arrive
      // with created = false, which prevents the parsed expression's constant from being mutated.
      Variant result = CalculateToVariant(expr, out bool created);

      if(result.VarType != req_type)
      {
        if(created)
          result.Convert(req_type);
        else
        {
          // construct new object
          Variant converted = new Variant(result);
          converted.Convert(req_type);

          return converted;
        }
      }

      return result;
    }

    /// <summary>
    /// Evaluate XPath expression and convert it to <c>Variant</c> numeric type.
    /// </summary>
    /// <param name="expr">Expression to evaluate.</param>
    /// <returns>Calculated expression value in <c>Variant</c> type.</returns>
    private Variant CalculateToNumberVariant(ExprEl expr)
    {
      // evaluate arguments
      Variant result = CalculateToVariant(expr, out bool created);

      switch(result.VarType)
      {
        case TypeCode.String:
        case TypeCode.Boolean:
          {
            if(created)
              result.Convert(TypeCode.Int64);
            else
            {
              // construct new object
              Variant converted = new Variant(result);
              converted.Convert(TypeCode.Int64);

              return converted;
            }
          }
          break;
      }

      return result;
    }

    /// <summary>
    /// Evaluate XPath expression and convert it to <c>Variant</c> integer type.
    /// </summary>
    /// <param name="expr">Expression to evaluate.</param>
    /// <returns>Calculated expression value in <c>Variant</c> type.</returns>
    private Variant CalculateToIntegerVariant(ExprEl expr)
    {
      // evaluate arguments
      Variant result = CalculateToVariant(expr, out bool created);

      switch(result.VarType)
      {
        case TypeCode.String:
        case TypeCode.Boolean:
        case TypeCode.Single:
        case TypeCode.Double:
          {
            if(created)
              result.Convert(TypeCode.Int64);
            else
            {
              // construct new object
              Variant converted = new Variant(result);
              converted.Convert(TypeCode.Int64);

              return converted;
            }
          }
          break;
      }

      return result;
    }

    /// <summary>
    /// Evaluate XPath expression and convert it to <c>Variant</c> integer type.
    /// </summary>
    /// <param name="expr">Expression to evaluate.</param>
    /// <returns>Calculated expression value in <c>Variant</c> type.</returns>
    private Variant CalculateToUIntegerVariant(ExprEl expr)
    {
      // evaluate arguments
      Variant result = CalculateToVariant(expr, out bool created);

      switch(result.VarType)
      {
        case TypeCode.Byte:
        case TypeCode.UInt16:
        case TypeCode.UInt32:
        case TypeCode.UInt64:
          break;
        default:
          {
            if(created)
              result.Convert(TypeCode.UInt64);
            else
            {
              // construct new object
              Variant converted = new Variant(result);
              converted.Convert(TypeCode.UInt64);

              return converted;
            }
          }
          break;
      }

      return result;
    }

    /// <summary>
    /// Evaluate XPath expression.
    /// </summary>
    /// <param name="expr">Expression to evaluate.</param>
    /// <returns>Calculated expression value.</returns>
    private BinNode Calculate(ExprEl expr)
    {
      switch(expr.type)
      {
        case ExprElType.EXPR_CONST:
          // The constant's Variant is wrapped, not copied, so anything that modifies a calculated
          // node's value would also alter the expression constant.
          return new BinValueCalculated(((ExprElConst)expr).data);
        case ExprElType.EXPR_PATH:
          return FindByPath((ExprElPath)expr);
        default:
          return CallFunction((ExprElFunc)expr);
      }
    }

    /// <summary>
    /// Evaluate XPath expression.
    /// </summary>
    /// <param name="expr">Expression to evaluate.</param>
    /// <param name="created">Whether the storage object was created or not.</param>
    /// <returns>Calculated expression value.</returns>
    private Variant CalculateToVariant(ExprEl expr, out bool created)
    {
      switch(expr.type)
      {
        case ExprElType.EXPR_CONST:
          {
            created = false;
            // This returns the expression's own constant object. Callers must respect created =
            // false and clone before converting.
            return ((ExprElConst)expr).data;
          }
        case ExprElType.EXPR_PATH:
          return ConvertToVariant(FindByPath((ExprElPath)expr), out created);
        default:
          // A function result may be an existing object (FnLookup's dictionary entry, or the node
          // value or constant that FnOpLAnd/LOr or a node function returns), so it is not fresh.
          created = false;
          return CallFunctionVariant((ExprElFunc)expr);
      }
    }

    /// <summary>
    /// Evaluate path element.
    /// </summary>
    /// <param name="path">Path element to evaluate.</param>
    /// <returns>Calculated path element value.</returns>
    private BinNode FindByPath(ExprElPath path)
    {
      // set context by default at first
      BinNode result = context_node;

      // evaluate all references in path element
      var refs = path.path;

      // check whether dependencies detection is enabled or not
      // disable dependencies detection inside
      bool detect_deps = DetectDependencies;
      DetectDependencies = false;

      foreach(RefEl el in refs)
      {
        // evaluate reference
        result = references[(int)el.type](result, el);

        // check whether to check dependency
        if(detect_deps && result.NodeType == BinNodeType.VALUEARRAY)
        {
          // initial node doesn't have dependencies inited yet
          if(initial_node.Dependencies == null)
          {
            initial_node.Dependencies = new BinNodeList() { result };
          }
          else
          {
            if(!initial_node.Dependencies.Contains(result))
              initial_node.Dependencies.Add(result);
          }
        }
      }

      // restore dependencies detection
      DetectDependencies = detect_deps;

      // check if dependencies detection is on
      if(DetectDependencies)
      {
        // are we get list of nodes after evaluation?
        if(result.NodeType == BinNodeType.COLLECTION)
        {
          // cast node object
          BinNodeCollection coll_node = (BinNodeCollection)result;

          // put all child nodes into current node's dependency list
          if(coll_node.Count > 0)
          {
            foreach(BinNode nd in coll_node)
            {
              // calculated nodes are excluded from dependencies list
              if(nd.NodeType != BinNodeType.CALCVALUE)
              {
                // initial node doesn't have dependencies inited yet
                if(initial_node.Dependencies == null)
                {
                  initial_node.Dependencies = new BinNodeList();
                }
                initial_node.Dependencies.Add(nd);
              }
            }
          }
        }
        // single node value evaluated - check whether it's array
        else if(result.NodeType != BinNodeType.CALCVALUE && result.NodeType != BinNodeType.VALUEARRAY)
        {
          // simply add this node into dependency list
          // initial node doesn't have dependencies inited yet
          if(initial_node.Dependencies == null)
          {
            initial_node.Dependencies = new BinNodeList();
          }
          initial_node.Dependencies.Add(result);
        }
      }

      return result;
    }

    /// <summary>
    /// Evaluate function.
    /// </summary>
    /// <param name="fn">Function expression to evaluate.</param>
    /// <returns>Function calculated value.</returns>
    private BinNode CallFunction(ExprElFunc fn)
    {
      BinNode result;

      switch(fn.ftype)
      {
        case FuncType.FN_USER:
          {
            // prepare function parameters
            BinNodeCollection parameters = new BinNodeCollection();
            foreach(ExprEl arg in fn.args)
            {
              parameters.ChildNodes.AddLast(Calculate(arg));
            }

            // call user-defined function
            result = FnUser(fn.nspace, fn.name, parameters);
          }
          break;
        default:
          {
            // The FuncType value picks the table. Values below MAX_VARFUNCS return a Variant,
            // which is wrapped in a calculated node. Values at or above it index functions_n after
            // subtracting the offset.
            if((int)fn.ftype < MAX_VARFUNCS)
              result = new BinValueCalculated(functions_v[(int)fn.ftype](fn.args));
            else
              result = functions_n[(int)fn.ftype - MAX_VARFUNCS](fn.args);
          }
          break;
      }

      return result;
    }

    /// <summary>
    /// Evaluate function with conversion.
    /// </summary>
    /// <param name="fn">Function expression to evaluate.</param>
    /// <returns>Function calculated value in variant form.</returns>
    private Variant CallFunctionVariant(ExprElFunc fn)
    {
      Variant result;

      switch(fn.ftype)
      {
        case FuncType.FN_USER:
          {
            // prepare function parameters
            BinNodeCollection parameters = new BinNodeCollection();
            foreach(ExprEl arg in fn.args)
            {
              parameters.ChildNodes.AddLast(Calculate(arg));
            }

            // call user-defined function
            result = ConvertToVariant(FnUser(fn.nspace, fn.name, parameters));
          }
          break;
        default:
          {
            // This mirrors CallFunction, but a node function result is flattened to a Variant
            // here. A collection therefore becomes its single item's value or its count.
            if((int)fn.ftype < MAX_VARFUNCS)
              result = functions_v[(int)fn.ftype](fn.args);
            else
              result = ConvertToVariant(functions_n[(int)fn.ftype - MAX_VARFUNCS](fn.args));
          }
          break;
      }

      return result;
    }

    /// <summary>
    /// Add node in forward direction.
    /// </summary>
    /// <param name="parent">Node to add with child nodes.</param>
    /// <param name="coll">Collection to add to.</param>
    /// <param name="unique">Add unique value indicator.</param>
    private void AddNodeForward(BinNode parent, BinNodeCollection coll, bool unique)
    {
      // add node
      if(unique)
        coll.AddUnique(parent);
      else
        coll.ChildNodes.Add(parent);

      // add all childs
      if(parent.HasChildNodes)
      {
        foreach(BinNode node in parent.ChildNodes)
          AddNodeForward(node, coll, unique);
      }
    }

    /// <summary>
    /// Add node in backward direction.
    /// </summary>
    /// <param name="parent">Node to add with child nodes.</param>
    /// <param name="coll">Collection to add to.</param>
    /// <param name="unique">Add unique value indicator.</param>
    private void AddNodeBackward(BinNode parent, BinNodeCollection coll, bool unique)
    {
      // add all childs first
      if(parent.HasChildNodes)
      {
        foreach(BinNode node in parent.ChildNodes.ReverseEnumerator)
          AddNodeBackward(node, coll, unique);
      }

      // add node
      if(unique)
        coll.AddUnique(parent);
      else
        coll.ChildNodes.Add(parent);
    }

    /// <summary>
    /// Root reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindRoot(BinNode context, RefEl el)
    {
      // This uses the root of the current context node, not of the path's incoming node. An
      // absolute path inside a predicate therefore still resolves from the item's tree.
      return context_node.RootNode;
    }

    /// <summary>
    /// Parent reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindParent(BinNode context, RefEl el)
    {
      if(context.NodeType == BinNodeType.COLLECTION)
      {
        // cast collection
        BinNodeCollection coll = (BinNodeCollection)context;

        // construct new result
        BinNodeCollection result = new BinNodeCollection();

        foreach(BinNode node in coll)
          result.AddUnique(node.ParentNode);

        return result;
      }

      // A node without a parent yields an empty collection rather than null, so later steps always
      // receive a node.
      return context.ParentNode ?? new BinNodeCollection();
    }

    /// <summary>
    /// Preceding reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindPreceding(BinNode context, RefEl el)
    {
      BinNodeCollection coll = new BinNodeCollection();

      if(context.NodeType == BinNodeType.COLLECTION)
      {
        // cast collection
        BinNodeCollection list = (BinNodeCollection)context;

        foreach(BinNode obj in list)
        {
          BinNode tmp = obj.PreviousSibling;
          while(tmp != null)
          {
            // Preceding nodes are collected from nearest to farthest, each subtree in reverse
            // document order. Deduplication is needed only when several context nodes share
            // predecessors.
            AddNodeBackward(tmp, coll, true);
            tmp = tmp.PreviousSibling;
          }
        }
      }
      else
      {
        BinNode tmp = context.PreviousSibling;
        while(tmp != null)
        {
          AddNodeBackward(tmp, coll, false);
          tmp = tmp.PreviousSibling;
        }
      }

      // also collect all ancestors
      coll.ChildNodes.AddRange(((BinNodeCollection)FindAncestor(context, el)).ChildNodes);

      return coll;
    }

    /// <summary>
    /// Following reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindFollowing(BinNode context, RefEl el)
    {
      BinNodeCollection coll = new BinNodeCollection();

      // also collect all descendants
      coll.ChildNodes.AddRange(((BinNodeCollection)FindDescendant(context, el)).ChildNodes);

      if(context.NodeType == BinNodeType.COLLECTION)
      {
        // cast collection
        BinNodeCollection list = (BinNodeCollection)context;

        foreach(BinNode obj in list)
        {
          BinNode tmp = obj.NextSibling;
          while(tmp != null)
          {
            AddNodeForward(tmp, coll, true);
            tmp = tmp.NextSibling;
          }
        }
      }
      else
      {
        BinNode tmp = context.NextSibling;
        while(tmp != null)
        {
          AddNodeForward(tmp, coll, false);
          tmp = tmp.NextSibling;
        }
      }

      return coll;
    }

    /// <summary>
    /// Ancestor reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindAncestor(BinNode context, RefEl el)
    {
      BinNodeCollection coll = new BinNodeCollection();
      if(context.NodeType == BinNodeType.COLLECTION)
      {
        // cast collection
        BinNodeCollection list = (BinNodeCollection)context;

        foreach(BinNode obj in list)
        {
          BinNode tmp = obj.ParentNode;
          while(tmp != null)
          {
            // Ancestors of several collection members overlap near the root, so duplicates are
            // filtered. A single node's chain cannot repeat, so it is appended directly.
            coll.AddUnique(tmp);
            tmp = tmp.ParentNode;
          }
        }
      }
      else
      {
        BinNode tmp = context.ParentNode;
        while(tmp != null)
        {
          coll.ChildNodes.AddLast(tmp);
          tmp = tmp.ParentNode;
        }
      }
      return coll;
    }

    /// <summary>
    /// Descendant reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindDescendant(BinNode context, RefEl el)
    {
      BinNodeCollection result = new BinNodeCollection();
      if(context.NodeType == BinNodeType.COLLECTION)
      {
        // cast collection
        BinNodeCollection list = (BinNodeCollection)context;

        foreach(BinNode obj in list)
        {
          if(obj.HasChildNodes)
          {
            foreach(BinNode node in obj.ChildNodes)
              AddNodeForward(node, result, true);
          }
        }
      }
      else if(context.HasChildNodes)
      {
        foreach(BinNode node in context.ChildNodes)
          AddNodeForward(node, result, false);
      }
      return result;
    }

    /// <summary>
    /// Ancestor and self reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindAncestorOrSelf(BinNode context, RefEl el)
    {
      BinNodeCollection result = (BinNodeCollection)FindAncestor(context, el);

      // add current node to the begin of result list
      if(context.NodeType == BinNodeType.COLLECTION)
        result.ChildNodes.InsertRange(0, context.ChildNodes);
      else
        result.ChildNodes.Insert(0, context);

      return result;
    }

    /// <summary>
    /// Descendant and self reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindDescendantOrSelf(BinNode context, RefEl el)
    {
      BinNodeCollection result = (BinNodeCollection)FindDescendant(context, el);

      // add current node to the begin of result list
      if(context.NodeType == BinNodeType.COLLECTION)
        result.ChildNodes.InsertRange(0, context.ChildNodes);
      else
        result.ChildNodes.Insert(0, context);

      return result;
    }

    /// <summary>
    /// Following sibling reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindFollowingSibling(BinNode context, RefEl el)
    {
      BinNodeCollection coll = new BinNodeCollection();
      if(context.NodeType == BinNodeType.COLLECTION)
      {
        // cast collection
        BinNodeCollection list = (BinNodeCollection)context;

        foreach(BinNode obj in list)
        {
          BinNode tmp = obj.NextSibling;
          while(tmp != null)
          {
            coll.AddUnique(tmp);
            tmp = tmp.NextSibling;
          }
        }
      }
      else
      {
        BinNode tmp = context.NextSibling;
        while(tmp != null)
        {
          coll.ChildNodes.AddLast(tmp);
          tmp = tmp.NextSibling;
        }
      }
      return coll;
    }

    /// <summary>
    /// Preceding sibling reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindPrecedingSibling(BinNode context, RefEl el)
    {
      BinNodeCollection coll = new BinNodeCollection();
      if(context.NodeType == BinNodeType.COLLECTION)
      {
        // cast collection
        BinNodeCollection list = (BinNodeCollection)context;

        foreach(BinNode obj in list)
        {
          BinNode tmp = obj.PreviousSibling;
          while(tmp != null)
          {
            coll.AddUnique(tmp);
            tmp = tmp.PreviousSibling;
          }
        }
      }
      else
      {
        BinNode tmp = context.PreviousSibling;
        while(tmp != null)
        {
          coll.ChildNodes.AddLast(tmp);
          tmp = tmp.PreviousSibling;
        }
      }

      return coll;
    }

    /// <summary>
    /// First following sibling reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindFirstFollowingSibling(BinNode context, RefEl el)
    {
      if(context.NodeType == BinNodeType.COLLECTION)
      {
        // cast collection
        BinNodeCollection list = (BinNodeCollection)context;

        // construct new result
        BinNodeCollection result = new BinNodeCollection();

        foreach(BinNode node in list)
          result.AddUnique(node.NextSibling);

        return result;
      }

      // A missing sibling becomes an empty collection, so the next step still has a node to work
      // on.
      return context.NextSibling ?? new BinNodeCollection();
    }

    /// <summary>
    /// Last preceding sibling reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindLastPrecedingSibling(BinNode context, RefEl el)
    {
      if(context.NodeType == BinNodeType.COLLECTION)
      {
        // cast collection
        BinNodeCollection list = (BinNodeCollection)context;

        // construct new result
        BinNodeCollection result = new BinNodeCollection();

        foreach(BinNode node in list)
          result.AddUnique(node.PreviousSibling);

        return result;
      }

      return context.PreviousSibling ?? new BinNodeCollection();
    }

    /// <summary>
    /// Child reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindChild(BinNode context, RefEl el)
    {
      BinNodeCollection result = new BinNodeCollection();

      if(context.NodeType == BinNodeType.COLLECTION)
      {
        // cast collection
        BinNodeCollection list = (BinNodeCollection)context;

        foreach(BinNode obj in list)
        {
          if(obj.HasChildNodes)
          {
            // Children of collection members are not deduplicated. Overlapping input therefore
            // gives repeated children.
            foreach(BinNode node in obj.ChildNodes)
              result.ChildNodes.AddLast(node);
          }
        }
      }
      else if(context.HasChildNodes)
      {
        foreach(BinNode node in context.ChildNodes)
          result.ChildNodes.AddLast(node);
      }
      return result;
    }

    /// <summary>
    /// Context node reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindCurrent(BinNode context, RefEl el)
    {
      // This is the node currently under predicate evaluation (changed by FindIndex), not the node
      // the path step started from.
      return context_node;
    }

    /// <summary>
    /// Initial node reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindContext(BinNode context, RefEl el)
    {
      // This is always the node the query was started on, whatever predicate nesting is active.
      return initial_node;
    }

    /// <summary>
    /// Subitem reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindField(BinNode context, RefEl el)
    {
      switch(context.NodeType)
      {
        case BinNodeType.COLLECTION:
          {
            // cast collection
            BinNodeCollection list = (BinNodeCollection)context;

            BinNodeCollection result = new BinNodeCollection();
            foreach(BinNode node in list)
            {
              // Each member is resolved separately. Collection results are flattened so the caller
              // sees a single-level list.
              BinNode res = FindField(node, el);
              if(res.NodeType == BinNodeType.COLLECTION)
              {
                // cast collection
                BinNodeCollection res_list = (BinNodeCollection)res;

                // add all items to evaluation result
                result.ChildNodes.AddRange(res_list.ChildNodes);
              }
              else
              {
                // add one item to evaluation result
                result.ChildNodes.AddLast(res);
              }
            }
            return result;
          }
        case BinNodeType.STRUCT:
        case BinNodeType.DOCUMENT:
          {
            // cast structure node and obtain schema
            BinStruct node = (BinStruct)context;
            IBinSchemaInfo info = node.SchemaInfo;

            // cast reference
            RefElField el_field = (RefElField)el;

            // A precomputed index of uint.MaxValue means the parser could not resolve the field
            // position, so the name search below is used.
            if(info != null && info.SchemaType != null && el_field.idx != uint.MaxValue)
            {
              // check whether structure has dictated names indexes
              if(info.SchemaType.Structure.IsHaventImplicits && !node.ItemRejected)
                return node[el_field.idx];
            }

            // find item by name
            BinNodeCollection result = new BinNodeCollection();
            foreach(BinNode item in node.ChildNodes)
            {
              // get item's schema and check item defined for it or not
              IBinSchemaInfo chinfo = item.SchemaInfo;
              if(chinfo != null && chinfo.SchemaItem != null)
              {
                if(chinfo.SchemaItem.Name == el_field.name)
                {
                  // check whether schema item is an array or not
                  if(item.NodeType == BinNodeType.VALUEARRAY || chinfo.SchemaItem.ArrayDimensions.Length == 0)
                  {
                    // direct return single item
                    return item;
                  }
                  else
                  {
                    // continue check predicate expression for each array item
                    result.ChildNodes.AddLast(item);
                  }
                }
              }
            }

            return result;
          }
      }
      // Node types without named fields yield an empty collection, so a missing field never
      // returns null.
      return new BinNodeCollection();
    }

    /// <summary>
    /// Index reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindIndex(BinNode context, RefEl el)
    {
      // create empty collection first
      BinNodeCollection result = new BinNodeCollection();

      // cast reference
      RefElIndex el_idx = (RefElIndex)el;

      // save current context
      long old_pos = position;
      long old_size = context_size;
      BinNode old_ctx = context_node;

      position = 0;
      long idx;
      BinNode result_node = null;

      switch(context.NodeType)
      {
        case BinNodeType.COLLECTION:
        case BinNodeType.STRUCT:
        case BinNodeType.DOCUMENT:
          {
            // setup new context
            context_size = context.Count;

            foreach(BinNode obj in context)
            {
              context_node = obj;

              // calculate subexpression in new context
              BinNode ext_res = Calculate(el_idx.expr);
              switch(ext_res.NodeType)
              {
                case BinNodeType.VALUE:
                case BinNodeType.CALCVALUE:
                  {
                    // cast value
                    BinValue ext_val = (BinValue)ext_res;

                    // A Boolean result filters. The item is kept when true, and position advances
                    // for every item tested, not only the kept ones.
                    if(ext_val.VarType == TypeCode.Boolean)
                    {
                      if((bool)ext_val.Value)
                        result.ChildNodes.AddLast(context_node);

                      // increment
                      ++position;
                      continue;
                    }
                  }
                  break;
              }

              // expression is an index - select item by it
              idx = (long)ConvertToIntegerVariant(ext_res);
              if(idx >= 0 && idx < context_size)
                result_node = context.ChildNodes[idx].Value;

              break;
            }
          }
          break;
        case BinNodeType.VALUEARRAY:
          {
            // For a value array the expression is evaluated once, with the array itself as
            // context, and must be an index. Boolean filtering is not supported here.
            context_size = 1;
            context_node = context;

            idx = (long)CalculateToIntegerVariant(el_idx.expr);
            if(idx >= 0 && idx < context_node.Count)
              result_node = new BinValueCalculated(((BinValueArray)context_node).GetValue(idx), true);
          }
          break;
      }

      // restore previous context
      context_size = old_size;
      position = old_pos;
      context_node = old_ctx;

      if(result_node == null)
        result_node = result; // if value not found, return empty value

      return result_node;
    }

    /// <summary>
    /// Function reference handler.
    /// </summary>
    /// <param name="context">Context node.</param>
    /// <param name="el">Second operand.</param>
    /// <returns>Result node.</returns>
    private BinNode FindFunction(BinNode context, RefEl el)
    {
      // The function runs in the current evaluation context. The incoming path node is not passed
      // to it.
      return CallFunction(((RefElFunc)el).func);
    }

    /// <summary>
    /// Convert source node to boolean type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnBoolean(List<ExprEl> parameters)
    {
      return CalculateToTypedVariant(parameters[0], TypeCode.Boolean);
    }

    /// <summary>
    /// Convert source type or current context node to numeric type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnNumber(List<ExprEl> parameters)
    {
      Variant result;
      bool created;

      // calculate or get initial value
      if(parameters.Count > 0)
      {
        ExprEl el = parameters[0];
        // A constant argument is used directly and marked not-created, so the Boolean and string
        // branches below clone before converting.
        if(el.type == ExprElType.EXPR_CONST)
        {
          result = ((ExprElConst)el).data;
          created = false;
        }
        else
          result = CalculateToVariant(el, out created);
      }
      else
        result = ConvertToVariant(context_node, out created);

      switch(result.VarType)
      {
        case TypeCode.Boolean:
          {
            if(created)
              result.Convert(TypeCode.Int64);
            else
            {
              // construct new object
              Variant converted = new Variant(result);
              converted.Convert(TypeCode.Int64);

              result = converted;
            }
          }
          break;
        case TypeCode.String:
          {
            // cast to number
            int radix;
            if(parameters.Count > 1)
            {
              // radix must be an integer constant
              radix = (int)CalculateToIntegerVariant(parameters[1]);
            }
            else
              radix = 0;

            if(created)
              result.ToNumber((string)result, radix);
            else
            {
              // construct new object
              Variant converted = new Variant();
              converted.ToNumber((string)result, radix);

              result = converted;
            }
          }
          break;
      }
      return result;
    }

    /// <summary>
    /// Convert source node to 8bit unsigned integer type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnU8(List<ExprEl> parameters)
    {
      return CalculateToTypedVariant(parameters[0], TypeCode.Byte);
    }

    /// <summary>
    /// Convert source node to 8bit signed integer type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnS8(List<ExprEl> parameters)
    {
      return CalculateToTypedVariant(parameters[0], TypeCode.SByte);
    }

    /// <summary>
    /// Convert source node to 16bit unsigned integer type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnU16(List<ExprEl> parameters)
    {
      return CalculateToTypedVariant(parameters[0], TypeCode.UInt16);
    }

    /// <summary>
    /// Convert source node to 16bit signed integer type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnS16(List<ExprEl> parameters)
    {
      return CalculateToTypedVariant(parameters[0], TypeCode.Int16);
    }

    /// <summary>
    /// Convert source node to 32bit unsigned integer type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnU32(List<ExprEl> parameters)
    {
      return CalculateToTypedVariant(parameters[0], TypeCode.UInt32);
    }

    /// <summary>
    /// Convert source node to 32bit signed integer type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnS32(List<ExprEl> parameters)
    {
      return CalculateToTypedVariant(parameters[0], TypeCode.Int32);
    }

    /// <summary>
    /// Convert source node to 64bit unsigned integer type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnU64(List<ExprEl> parameters)
    {
      return CalculateToTypedVariant(parameters[0], TypeCode.UInt64);
    }

    /// <summary>
    /// Convert source node to 64bit signed integer type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnS64(List<ExprEl> parameters)
    {
      return CalculateToTypedVariant(parameters[0], TypeCode.Int64);
    }

    /// <summary>
    /// Convert source node to <c>Single</c> type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnSingle(List<ExprEl> parameters)
    {
      return CalculateToTypedVariant(parameters[0], TypeCode.Single);
    }

    /// <summary>
    /// Convert source node to <c>Double</c> type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnDouble(List<ExprEl> parameters)
    {
      return CalculateToTypedVariant(parameters[0], TypeCode.Double);
    }

    /// <summary>
    /// Convert specific expression to <c>Variant(String)</c> type.
    /// </summary>
    /// <param name="parameter">Expression to convert.</param>
    /// <returns>Converted value.</returns>
    private string ToStringCore(ExprEl parameter)
    {
      // Any value is cast to string through the Variant conversion. A path result with several
      // nodes gives its count as text.
      return (string)CalculateToVariant(parameter, out _);
    }

    /// <summary>
    /// Convert source type or current context node to string type handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>The result of the conversion.</returns>
    private Variant FnString(List<ExprEl> parameters)
    {
      Variant result;

      // calculate or get initial value
      BinNode source = parameters.Count > 0 ? Calculate(parameters[0]) : context_node;

      // check node type
      if(IsStringableObject(source))
      {
        result = ConvertToVariant(source);
      }
      else
      {
        switch(source.NodeType)
        {
          case BinNodeType.COLLECTION:
            {
              // cast node
              BinNodeCollection coll = (BinNodeCollection)source;

              // check whether all contents of collection are values
              bool only_values = true;
              // The collection becomes a string only if every member is a scalar value. One struct
              // member makes it fall through to numeric formatting of its count.
              foreach(BinNode node in coll.ChildNodes)
              {
                switch(node.NodeType)
                {
                  case BinNodeType.VALUE:
                  case BinNodeType.CALCVALUE:
                    break;
                  default:
                    only_values = false;
                    break;
                }

                if(!only_values)
                  break;
              }

              if(only_values)
              {
                // create string by concatenating all node values
                StringBuilder sb = new StringBuilder();
                foreach(BinNode node in coll.ChildNodes)
                {
                  // cast value and convert it to string representation
                  BinValue value = (BinValue)node;

                  // force 16bit char conversion
                  sb.Append((char)(ushort)value.Value);
                }

                result = new Variant(TypeCode.String);
                result.Assign(sb.ToString());
                return result;
              }
            }
            break;
          case BinNodeType.VALUEARRAY:
            {
              // concatenate all node values
              StringBuilder sb = new StringBuilder();

              // cast node
              BinValueArray arr = (BinValueArray)source;

              // Any value array is turned into text here, whatever its item type, since character
              // arrays were already handled above. Each item is narrowed to a 16-bit code unit.
              for(int i = 0; i < arr.Count; ++i)
              {
                // obtain item value
                Variant node = arr.GetValue(i);

                // force 16bit char conversion
                sb.Append((char)(ushort)node);
              }

              result = new Variant(TypeCode.String);
              result.Assign(sb.ToString());
              return result;
            }
        }

        // default radix
        int radix;
        if(parameters.Count > 1)
        {
          // radix must be an integer constant
          radix = (int)CalculateToIntegerVariant(parameters[1]);
        }
        else
          radix = 10;

        // Other nodes are formatted in the given radix, defaulting to 10. Structs and non-scalar
        // collections format their count.
        result = ConvertToVariant(source, out bool created);

        if(created)
          result.Assign(result.ToString(radix));
        else
        {
          // construct new object
          Variant converted = new Variant(TypeCode.String);
          converted.Assign(result.ToString(radix));

          result = converted;
        }
      }
      return result;
    }

    /// <summary>
    /// Get dictionary value by item value handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Dictionary value for the specified parameter.</returns>
    private Variant FnLookup(List<ExprEl> parameters)
    {
      // find schema object first.
      // name of dictionary is a first parameter
      Variant result = null;

      if(initial_node.OwnerDocument != null && initial_node.OwnerDocument.Schema != null)
      {
        // Argument 0 names the dictionary and argument 1 is the key. Arguments are evaluated only
        // when the document has a schema.
        string dict_name = ToStringCore(parameters[0]);
        Variant dict_item = CalculateToVariant(parameters[1], out _);

        // Lookup reads dictionaries from the initial node's document, not the current predicate
        // item's.
        foreach(BinSchemaDictionary dict in initial_node.OwnerDocument.Schema.Dictionaries)
        {
          if(dict.Name == dict_name)
          {
            // Only the first dictionary with a matching name is consulted. The Variant it returns
            // is passed back as is, not copied.
            result = dict.Get(dict_item);
            break;
          }
        }
      }

      // check whether value is found in dictionary or not
      if(result == null)
        result = new Variant();

      return result;
    }

    /// <summary>
    /// User-defined power function handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of power function execution.</returns>
    private Variant FnPower(List<ExprEl> parameters)
    {
      Variant arg0 = CalculateToTypedVariant(parameters[0], TypeCode.Double);
      Variant arg1 = CalculateToTypedVariant(parameters[1], TypeCode.Double);

      // calculate value
      double val = Math.Pow((double)arg0, (double)arg1);

      // create result
      Variant result = new Variant(TypeCode.Double);
      result.Assign(val);

      return result;
    }

    /// <summary>
    /// Array item count handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Number of child items in parameter.</returns>
    private Variant FnCount(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.Int64);

      BinNode calc = parameters.Count > 0 ? Calculate(parameters[0]) : context_node;
      result.Assign(calc.Count);

      return result;
    }

    /// <summary>
    /// Sum structure items core handler.
    /// </summary>
    /// <param name="parameter">Node to sum.</param>
    /// <returns>Sum result.</returns>
    private Variant FnSumCore(BinNode parameter)
    {
      // Summation starts from Int64 zero, and mixing with other numeric types follows the Variant
      // + operator's promotion.
      Variant result = new Variant(TypeCode.Int64);

      switch(parameter.NodeType)
      {
        case BinNodeType.VALUE:
        case BinNodeType.CALCVALUE:
          {
            // cast node
            BinValue val_node = (BinValue)parameter;

            switch(val_node.VarType)
            {
              // Boolean and string values contribute nothing to the sum.
              case TypeCode.Boolean:
              case TypeCode.String:
                break;
              default:
                result.Assign(result + val_node.Value);
                break;
            }
          }
          break;
        case BinNodeType.VALUEARRAY:
          {
            // cast node
            BinValueArray val_arr = (BinValueArray)parameter;

            switch(val_arr.VarType)
            {
              case TypeCode.Boolean:
              case TypeCode.String:
                break;
              default:
                // bin stream array contents
                for(long i = 0; i < val_arr.Count; ++i)
                {
                  result.Assign(result + val_arr.GetValue(i));
                }
                break;
            }
          }
          break;
        default:
          // bin stream sized node children nodes.
          // call this handler for each child
          foreach(BinNode node in (BinStruct)parameter)
            result.Assign(result + FnSumCore(node));
          break;
      }

      return result;
    }

    /// <summary>
    /// Sum structure items handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of the function execution.</returns>
    private Variant FnSum(List<ExprEl> parameters)
    {
      Variant result;
      BinNode calc = parameters.Count > 0 ? Calculate(parameters[0]) : context_node;

      if(calc.NodeType == BinNodeType.COLLECTION)
      {
        result = new Variant(TypeCode.Int64);
        foreach(BinNode node in calc)
        {
          result.Assign(result + FnSumCore(node));
        }
      }
      else
        result = FnSumCore(calc);

      return result;
    }

    /// <summary>
    /// Get item name by <c>QName</c> handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Name of item by <c>QName</c> for the resolved node.</returns>
    private Variant FnName(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.String);

      BinNode calc = parameters.Count > 0 ? Calculate(parameters[0]) : context_node;
      if(calc.SchemaInfo != null && calc.SchemaInfo.SchemaItem != null)
        result.Assign(calc.SchemaInfo.SchemaItem.Name);

      return result;
    }

    /// <summary>
    /// Get type name by <c>QName</c> handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Name of item type by <c>QName</c> for the resolved node.</returns>
    private Variant FnType(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.String);

      BinNode calc = parameters.Count > 0 ? Calculate(parameters[0]) : context_node;
      if(calc.SchemaInfo != null && calc.SchemaInfo.SchemaType != null)
      {
        string typename = calc.SchemaInfo.SchemaType.Name;
        // A "*" suffix marks a value array, the same marker FnArrayOf appends.
        if(calc.NodeType == BinNodeType.VALUEARRAY)
          typename += "*";

        result.Assign(typename);
      }

      return result;
    }

    /// <summary>
    /// User-defined array convert handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private BinNode FnArray(List<ExprEl> parameters)
    {
      BinNode calc = Calculate(parameters[0]);
      if(calc.NodeType != BinNodeType.COLLECTION)
        return new BinNodeCollection() { ChildNodes = { calc } };

      return calc;
    }

    /// <summary>
    /// User-defined type of array handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnArrayOf(List<ExprEl> parameters)
    {
      // get type first
      Variant result = FnType(parameters);

      // concatenate with `*` to mark item as array
      Variant marker = new Variant(TypeCode.String);
      marker.Assign("*");

      result.Assign(result + marker);

      return result;
    }

    /// <summary>
    /// Check whether structure item contains items or not
    /// handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Check result.</returns>
    private Variant FnIsArray(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.Boolean);

      BinNode calc = parameters.Count > 0 ? Calculate(parameters[0]) : context_node;
      switch(calc.NodeType)
      {
        case BinNodeType.COLLECTION:
        case BinNodeType.VALUEARRAY:
          // An empty collection still counts as an array.
          result.Assign(true);
          break;
      }

      return result;
    }

    /// <summary>
    /// Check whether structure item contains record or not
    /// handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Check result.</returns>
    private Variant FnIsRecord(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.Boolean);

      BinNode calc = parameters.Count > 0 ? Calculate(parameters[0]) : context_node;
      switch(calc.NodeType)
      {
        case BinNodeType.STRUCT:
        case BinNodeType.DOCUMENT:
          result.Assign(true);
          break;
      }

      return result;
    }

    /// <summary>
    /// Check whether structure item contains value or not
    /// handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Check result.</returns>
    private Variant FnIsScalar(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.Boolean);

      BinNode calc = parameters.Count > 0 ? Calculate(parameters[0]) : context_node;
      switch(calc.NodeType)
      {
        case BinNodeType.VALUE:
        case BinNodeType.CALCVALUE:
          result.Assign(true);
          break;
      }

      return result;
    }

    /// <summary>
    /// User-defined `false` handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnFalse(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.Boolean);
      result.Assign(false);

      return result;
    }

    /// <summary>
    /// User-defined `true` handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnTrue(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.Boolean);
      result.Assign(true);

      return result;
    }

    /// <summary>
    /// User-defined invert function handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of invert function execution.</returns>
    private Variant FnNot(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.Boolean);

      // Like FnBoolean, only the first argument is read.
      result.Assign(!(bool)FnBoolean(parameters));

      return result;
    }

    /// <summary>
    /// User-defined bit invert function handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of bit invert function execution.</returns>
    private Variant FnBitnot(List<ExprEl> parameters)
    {
      // Unsigned conversion keeps the operand's width. For example, u8(5) gives 250, while a plain
      // signed 5 is widened to UInt64 first.
      Variant result = new Variant(CalculateToUIntegerVariant(parameters[0]));

      result.Assign(~result);

      return result;
    }

    /// <summary>
    /// User-defined unary minus handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of unary minus function execution.</returns>
    private Variant FnUminus(List<ExprEl> parameters)
    {
      // Floating-point operands are truncated to Int64 before negation.
      Variant result = new Variant(CalculateToIntegerVariant(parameters[0]));

      result.Assign(-result);

      return result;
    }

    /// <summary>
    /// User-defined last position handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnLast(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.Int64);

      // Positions are zero-based. Outside any predicate context_size is 1, so last() is 0.
      result.Assign(context_size - 1);

      return result;
    }

    /// <summary>
    /// User-defined current position handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnPosition(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.Int64);

      // With an argument, the evaluated node's own Position is reported instead of the predicate
      // counter.
      result.Assign(parameters.Count > 0 ? Calculate(parameters[0]).Position : position);

      return result;
    }

    /// <summary>
    /// User-defined conditional operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private BinNode FnChoice(List<ExprEl> parameters)
    {
      // Argument 0 is the condition. Only the selected branch is evaluated, so the other branch's
      // side effects and dependency recording do not happen.
      if(!(bool)FnBoolean(parameters))
      {
        return Calculate(parameters[2]);
      }

      return Calculate(parameters[1]);
    }

    /// <summary>
    /// User-defined current item index handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnIndex(List<ExprEl> parameters)
    {
      // create variant for result - item index
      Variant result = new Variant(TypeCode.Int64);

      // check whether level is specified or not
      if(parameters.Count > 0)
      {
        // evaluate nested level
        Variant level = CalculateToIntegerVariant(parameters[0]);
        // Level 0 is the current index. Level n reads the n-th saved outer index, since
        // Stack.ToArray lists the most recent push first. A level beyond the nesting depth throws.
        if((int)level == 0)
        {
          // current level
          result.Assign(Index);
        }
        else
        {
          // convert stack to array
          result.Assign(indexes.ToArray()[(int)level - 1]);
        }
      }
      else
        result.Assign(Index);

      return result;
    }

    /// <summary>
    /// Slice operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Evaluated slicing value.</returns>
    private BinNode FnSlice(List<ExprEl> parameters)
    {
      // evaluate first expr
      BinNode source = Calculate(parameters[0]);
      // The source size comes from Count before the type is checked. A source that is neither a
      // collection nor a value array yields an empty result.
      long source_size = source.Count;

      BinNodeType node_type = source.NodeType;

      // construct result
      BinNodeCollection result = new BinNodeCollection();

      // evaluate start index
      long start = (long)CalculateToIntegerVariant(parameters[1]);
      // evaluate length
      long len = (long)CalculateToIntegerVariant(parameters[2]);

      // check values
      if(start >= 0)
      {
        if(start > source_size)
          start = source_size;
      }
      else
      {
        // A negative start counts from the end and is clamped to 0. For example, with size 10,
        // start -3 gives 7.
        start = source_size + start;
        if(start < 0)
          start = 0;
      }

      // The length is clipped to the end. For example, with size 10, start 7 and length 5 gives
      // length 3.
      if(start + len > source_size)
        len = source_size - start;

      // calculate end index
      len += start;

      // create result list
      long i;
      if(node_type == BinNodeType.COLLECTION)
      {
        // ChildNodes[i] is indexed inside the loop, which may cost a walk along the list for each
        // item.
        for(i = start; i < len; ++i)
          result.ChildNodes.AddLast(((BinNodeCollection)source).ChildNodes[i].Value);
      }
      else if(node_type == BinNodeType.VALUEARRAY)
      {
        for(i = start; i < len; ++i)
          result.ChildNodes.AddLast(new BinValueCalculated(((BinValueArray)source).GetValue(i), true));
      }

      return result;
    }

    /// <summary>
    /// Alternate structure view handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Alternate view result.</returns>
    private BinNode FnAlterview(List<ExprEl> parameters)
    {
      // get input parameters
      int param_count = parameters.Count;

      // source value is 1st parameter
      BinNode src_val = param_count > 0 ? Calculate(parameters[0]) : context_node;

      // view name is 2nd parameter and string
      string view_name = param_count > 1 ? ToStringCore(parameters[1]) : string.Empty;

      // With no view name an empty string is passed, and the alternate-view lookup decides what
      // that means.
      return src_val.GetAlternateView(view_name, null);
    }

    /// <summary>
    /// User-defined `sizeof` handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnSizeof(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.Int64);

      BinNode calc = parameters.Count > 0 ? Calculate(parameters[0]) : context_node;
      result.Assign(calc.Size);

      return result;
    }

    /// <summary>
    /// `and` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private BinNode FnOpAnd(List<ExprEl> parameters)
    {
      BinNode lft_op, rht_op;
      // Operands are intersected while every one so far is a collection. After the first
      // non-collection operand the chain switches to bitwise AND for the rest and never returns to
      // set logic.
      bool col_only = true;

      // evaluate 1st operand first
      lft_op = Calculate(parameters[0]);

      // compute function for all other arguments
      for(int i = 1; i < parameters.Count; ++i)
      {
        // evaluate next operand
        rht_op = Calculate(parameters[i]);

        // check whether to perform collections intersection or not
        if(col_only && IsCollectionContext(lft_op, rht_op))
        {
          // collections intersection
          lft_op = IntersectCollections((BinNodeCollection)lft_op, (BinNodeCollection)rht_op);
        }
        else
        {
          // get integer representation of both operands
          lft_op = new BinValueCalculated(ConvertToUIntegerVariant(lft_op) & ConvertToUIntegerVariant(rht_op));

          // reset collections only flag
          col_only = false;
        }
      }

      return lft_op;
    }

    /// <summary>
    /// `or` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private BinNode FnOpOr(List<ExprEl> parameters)
    {
      BinNode lft_op, rht_op;
      bool col_only = true;

      // evaluate 1st operand first
      lft_op = Calculate(parameters[0]);

      // compute function for all other arguments
      for(int i = 1; i < parameters.Count; ++i)
      {
        // evaluate next operand
        rht_op = Calculate(parameters[i]);

        // check whether to perform collections union or not
        if(col_only && IsCollectionContext(lft_op, rht_op))
        {
          // collections union
          lft_op = UniteCollections((BinNodeCollection)lft_op, (BinNodeCollection)rht_op);
        }
        else
        {
          // get integer representation of both operands
          lft_op = new BinValueCalculated(ConvertToUIntegerVariant(lft_op) | ConvertToUIntegerVariant(rht_op));

          // reset collections only flag
          col_only = false;
        }
      }

      return lft_op;
    }

    /// <summary>
    /// `+` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpPlus(List<ExprEl> parameters)
    {
      BinNode lft_op, rht_op;
      // Strings are concatenated only while every operand so far is stringable. Once a number
      // appears, all later operands are added numerically, and strings are parsed to Int64.
      bool str_only = true;

      // evaluate 1st operand first
      lft_op = Calculate(parameters[0]);

      // compute function for all other arguments
      for(int i = 1; i < parameters.Count; ++i)
      {
        // evaluate next operand
        rht_op = Calculate(parameters[i]);

        // get integer representation of both operands
        Variant val1, val2;

        // check whether to perform string conversion or not
        if(str_only && IsStringableContext(lft_op, rht_op))
        {
          val1 = ConvertToVariant(lft_op);
          val2 = ConvertToVariant(rht_op);
        }
        else
        {
          val1 = ConvertToNumberVariant(lft_op);
          val2 = ConvertToNumberVariant(rht_op);
          str_only = false;
        }

        // store new value
        lft_op = new BinValueCalculated(val1 + val2);
      }

      // At least two parameters are assumed. With one, lft_op is not a calculated node and the
      // cast throws.
      return ((BinValueCalculated)lft_op).Value;
    }

    /// <summary>
    /// `/` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpDiv(List<ExprEl> parameters)
    {
      Variant result = CalculateToNumberVariant(parameters[0]);

      // compute function for all other arguments
      for(int i = 1; i < parameters.Count; ++i)
      {
        // get integer representation of both operands
        result /= CalculateToNumberVariant(parameters[i]);
      }

      return result;
    }

    /// <summary>
    /// `*` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpMul(List<ExprEl> parameters)
    {
      Variant result = CalculateToNumberVariant(parameters[0]);

      // compute function for all other arguments
      for(int i = 1; i < parameters.Count; ++i)
      {
        // get integer representation of both operands
        result *= CalculateToNumberVariant(parameters[i]);
      }

      return result;
    }

    /// <summary>
    /// `-` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpMinus(List<ExprEl> parameters)
    {
      Variant result = CalculateToNumberVariant(parameters[0]);

      // compute function for all other arguments
      for(int i = 1; i < parameters.Count; ++i)
      {
        // get integer representation of both operands
        result -= CalculateToNumberVariant(parameters[i]);
      }

      return result;
    }

    /// <summary>
    /// `mod` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpRem(List<ExprEl> parameters)
    {
      Variant result = CalculateToIntegerVariant(parameters[0]);

      // compute function for all other arguments
      for(int i = 1; i < parameters.Count; ++i)
      {
        // get integer representation of both operands
        result %= CalculateToIntegerVariant(parameters[i]);
      }

      return result;
    }

    /// <summary>
    /// `xor` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpXor(List<ExprEl> parameters)
    {
      Variant result = CalculateToUIntegerVariant(parameters[0]);

      // compute function for all other arguments
      for(int i = 1; i < parameters.Count; ++i)
      {
        // get integer representation of both operands
        result ^= CalculateToUIntegerVariant(parameters[i]);
      }

      return result;
    }

    /// <summary>
    /// `<<` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpLShift(List<ExprEl> parameters)
    {
      Variant result = CalculateToIntegerVariant(parameters[0]);

      // compute function for all other arguments
      for(int i = 1; i < parameters.Count; ++i)
      {
        // get integer representation of both operands
        result <<= (int)CalculateToIntegerVariant(parameters[i]);
      }

      return result;
    }

    /// <summary>
    /// `>>` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpRShift(List<ExprEl> parameters)
    {
      Variant result = CalculateToIntegerVariant(parameters[0]);

      // compute function for all other arguments
      for(int i = 1; i < parameters.Count; ++i)
      {
        // get integer representation of both operands
        result >>= (int)CalculateToIntegerVariant(parameters[i]);
      }

      return result;
    }

    /// <summary>
    /// `and` logical operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpLAnd(List<ExprEl> parameters)
    {
      Variant result = null;
      // Evaluation is left to right and stops at the first false. The returned Variant is that
      // operand's value, and empty parameters give null.
      foreach(ExprEl parameter in parameters)
      {
        result = CalculateToTypedVariant(parameter, TypeCode.Boolean);

        if(!(bool)result)
          break;
      }

      return result;
    }

    /// <summary>
    /// `or` logical operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpLOr(List<ExprEl> parameters)
    {
      Variant result = null;
      // Evaluation stops at the first true operand. With no parameters the result is null.
      foreach(ExprEl parameter in parameters)
      {
        result = CalculateToTypedVariant(parameter, TypeCode.Boolean);

        if((bool)result)
          break;
      }

      return result;
    }

    /// <summary>
    /// `=` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpEqu(List<ExprEl> parameters)
    {
      Variant op1, op2;

      // calculate operands
      BinNode op1_ex = Calculate(parameters[0]);
      BinNode op2_ex = Calculate(parameters[1]);

      // check whether to perform string conversion or not
      if(IsStringableContext(op1_ex, op2_ex))
      {
        op1 = ConvertToVariant(op1_ex);
        op2 = ConvertToVariant(op2_ex);
      }
      else
      {
        // convert to numbers
        op1 = ConvertToNumberVariant(op1_ex);
        op2 = ConvertToNumberVariant(op2_ex);
      }

      // check values equality
      Variant result = new Variant(TypeCode.Boolean);
      result.Assign(op1 == op2);

      return result;
    }

    /// <summary>
    /// `!=` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpNe(List<ExprEl> parameters)
    {
      Variant op1, op2;

      // calculate operands
      BinNode op1_ex = Calculate(parameters[0]);
      BinNode op2_ex = Calculate(parameters[1]);

      // check whether to perform string conversion or not
      if(IsStringableContext(op1_ex, op2_ex))
      {
        op1 = ConvertToVariant(op1_ex);
        op2 = ConvertToVariant(op2_ex);
      }
      else
      {
        // convert to numbers
        op1 = ConvertToNumberVariant(op1_ex);
        op2 = ConvertToNumberVariant(op2_ex);
      }

      // check values equality
      Variant result = new Variant(TypeCode.Boolean);
      result.Assign(op1 != op2);

      return result;
    }

    /// <summary>
    /// `<` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpLess(List<ExprEl> parameters)
    {
      Variant op1, op2;

      // calculate operands
      BinNode op1_ex = Calculate(parameters[0]);
      BinNode op2_ex = Calculate(parameters[1]);

      // check whether to perform string conversion or not
      if(IsStringableContext(op1_ex, op2_ex))
      {
        op1 = ConvertToVariant(op1_ex);
        op2 = ConvertToVariant(op2_ex);
      }
      else
      {
        // convert to numbers
        op1 = ConvertToNumberVariant(op1_ex);
        op2 = ConvertToNumberVariant(op2_ex);
      }

      // check values equality
      Variant result = new Variant(TypeCode.Boolean);
      result.Assign(op1 < op2);

      return result;
    }

    /// <summary>
    /// `<=` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpLessEqu(List<ExprEl> parameters)
    {
      Variant op1, op2;

      // calculate operands
      BinNode op1_ex = Calculate(parameters[0]);
      BinNode op2_ex = Calculate(parameters[1]);

      // check whether to perform string conversion or not
      if(IsStringableContext(op1_ex, op2_ex))
      {
        op1 = ConvertToVariant(op1_ex);
        op2 = ConvertToVariant(op2_ex);
      }
      else
      {
        // convert to numbers
        op1 = ConvertToNumberVariant(op1_ex);
        op2 = ConvertToNumberVariant(op2_ex);
      }

      // check values equality
      Variant result = new Variant(TypeCode.Boolean);
      result.Assign(op1 <= op2);

      return result;
    }

    /// <summary>
    /// `>` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpMore(List<ExprEl> parameters)
    {
      Variant op1, op2;

      // calculate operands
      BinNode op1_ex = Calculate(parameters[0]);
      BinNode op2_ex = Calculate(parameters[1]);

      // check whether to perform string conversion or not
      if(IsStringableContext(op1_ex, op2_ex))
      {
        op1 = ConvertToVariant(op1_ex);
        op2 = ConvertToVariant(op2_ex);
      }
      else
      {
        // convert to numbers
        op1 = ConvertToNumberVariant(op1_ex);
        op2 = ConvertToNumberVariant(op2_ex);
      }

      // check values equality
      Variant result = new Variant(TypeCode.Boolean);
      result.Assign(op1 > op2);

      return result;
    }

    /// <summary>
    /// `>=` operator handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnOpMoreEqu(List<ExprEl> parameters)
    {
      Variant op1, op2;

      // calculate operands
      BinNode op1_ex = Calculate(parameters[0]);
      BinNode op2_ex = Calculate(parameters[1]);

      // check whether to perform string conversion or not
      if(IsStringableContext(op1_ex, op2_ex))
      {
        op1 = ConvertToVariant(op1_ex);
        op2 = ConvertToVariant(op2_ex);
      }
      else
      {
        // convert to numbers
        op1 = ConvertToNumberVariant(op1_ex);
        op2 = ConvertToNumberVariant(op2_ex);
      }

      // check values equality
      Variant result = new Variant(TypeCode.Boolean);
      result.Assign(op1 >= op2);

      return result;
    }

    /// <summary>
    /// User-defined is whitespace handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnIsWhitespace(List<ExprEl> parameters)
    {
      // create logical result
      Variant result = new Variant(TypeCode.Boolean);
      Variant calculated;

      // create character variant
      if(parameters.Count > 0)
      {
        // The character argument is converted to UInt16, so only one UTF-16 code unit is tested.
        // Strings are parsed numerically by the conversion rather than taking their first
        // character.
        calculated = CalculateToTypedVariant(parameters[0], TypeCode.UInt16);
      }
      else
        calculated = ConvertToTypedVariant(context_node, TypeCode.UInt16);

      // check character
      result.Assign(char.IsWhiteSpace((char)(ushort)calculated));

      return result;
    }

    /// <summary>
    /// User-defined is digit handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnIsDigit(List<ExprEl> parameters)
    {
      // create logical result
      Variant result = new Variant(TypeCode.Boolean);
      Variant calculated;

      // create character variant
      if(parameters.Count > 0)
      {
        calculated = CalculateToTypedVariant(parameters[0], TypeCode.UInt16);
      }
      else
        calculated = ConvertToTypedVariant(context_node, TypeCode.UInt16);

      // check character
      result.Assign(char.IsDigit((char)(ushort)calculated));

      return result;
    }

    /// <summary>
    /// User-defined is letter handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnIsLetter(List<ExprEl> parameters)
    {
      // create logical result
      Variant result = new Variant(TypeCode.Boolean);
      Variant calculated;

      // create character variant
      if(parameters.Count > 0)
      {
        calculated = CalculateToTypedVariant(parameters[0], TypeCode.UInt16);
      }
      else
        calculated = ConvertToTypedVariant(context_node, TypeCode.UInt16);

      // check character
      result.Assign(char.IsLetter((char)(ushort)calculated));

      return result;
    }

    /// <summary>
    /// User-defined is letter or digit handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnIsLetterOrDigit(List<ExprEl> parameters)
    {
      // create logical result
      Variant result = new Variant(TypeCode.Boolean);
      Variant calculated;

      // create character variant
      if(parameters.Count > 0)
      {
        calculated = CalculateToTypedVariant(parameters[0], TypeCode.UInt16);
      }
      else
        calculated = ConvertToTypedVariant(context_node, TypeCode.UInt16);

      // check character
      result.Assign(char.IsLetterOrDigit((char)(ushort)calculated));

      return result;
    }

    /// <summary>
    /// User-defined is punctuation handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function execution.</returns>
    private Variant FnIsPunctuation(List<ExprEl> parameters)
    {
      // create logical result
      Variant result = new Variant(TypeCode.Boolean);
      Variant calculated;

      // create character variant
      if(parameters.Count > 0)
      {
        calculated = CalculateToTypedVariant(parameters[0], TypeCode.UInt16);
      }
      else
        calculated = ConvertToTypedVariant(context_node, TypeCode.UInt16);

      // check character
      result.Assign(char.IsPunctuation((char)(ushort)calculated));

      return result;
    }

    /// <summary>
    /// User-defined `ToUpper`
    /// handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function call.</returns>
    private Variant FnToUpper(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.String);
      // ToUpper and ToLower use the current culture, so results can depend on the machine's locale
      // settings.
      result.Assign(ToStringCore(parameters[0]).ToUpper());

      return result;
    }

    /// <summary>
    /// User-defined `ToLower`
    /// handler.
    /// </summary>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>Result of function call.</returns>
    private Variant FnToLower(List<ExprEl> parameters)
    {
      Variant result = new Variant(TypeCode.String);
      result.Assign(ToStringCore(parameters[0]).ToLower());

      return result;
    }

    /// <summary>
    /// User-defined `fn` function handler.
    /// </summary>
    /// <param name="nspace">Namespace of external handler.</param>
    /// <param name="name">External function local name.</param>
    /// <param name="parameters">Function parameters.</param>
    /// <returns>External function returned result.</returns>
    private BinNode FnUser(string nspace, string name, BinNodeCollection parameters)
    {
      if(initial_node.OwnerDocument != null && initial_node.OwnerDocument.Schema != null)
      {
        // load plugin first
        IExternalFunction handler = PluginManager.LoadFunction(nspace, name, initial_node.OwnerDocument.Schema);

        if(handler != null)
        {
          return handler.Calculate(parameters);
        }

        // A document with a schema but no matching plugin is an error, not an empty result.
        throw new BinException(initial_node, "Cannot load encoding handler");
      }

      // return empty result
      return new BinValueCalculated();
    }
  }
}
