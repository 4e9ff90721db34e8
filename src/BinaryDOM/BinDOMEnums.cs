/*
 * Holds the codes shared by the schema reader, the path expressions and the node types. BinSchema
 * uses some of them directly. Types with ITEM_STRUCT are linked to structures by name. An FN_MUL
 * with no arguments stands for the '*' dimension. The RefElType steps decide which items a rule
 * depends on.
 */
namespace Gartalia.BinaryDOM {

    [System.Serializable]
    enum ExprElType
    {
        EXPR_CONST = 0,
        EXPR_PATH,
        EXPR_FUNC,
    }

    /// <summary>
    /// Punctuation starts at 200, reserved words at 1, and types at 100, with RT_UNKNOWN at 0. So
    /// the three sets never share a value: words end at 26, types at 117 and punctuation at 210.
    /// </summary>
    enum BinSchemaPunct
    {
        RP_OPEN_BRACE = 200,
        RP_CLOSE_BRACE,
        RP_OPEN_BRACKET,
        RP_CLOSE_BRACKET,
        RP_OPEN_CBRACE,
        RP_CLOSE_CBRACE,
        RP_OR,
        RP_SEMICOLON,
        RP_QUOTE,
        RP_EQU,
        RP_COMMA
    }

    enum BinSchemaRType
    {
        /// <summary>
        /// The code the tokenizer gives a word that is not registered (identifier or number).
        /// </summary>
        RT_UNKNOWN = 0,
        RT_U8 = 100,
        RT_S8,
        RT_U16,
        RT_S16,
        RT_U16BE,
        RT_S16BE,
        RT_U32,
        RT_U32BE,
        RT_S32,
        RT_S32BE,
        RT_U64,
        RT_U64BE,
        RT_S64,
        RT_S64BE,
        RT_CHAR,
        RT_WCHAR,
        RT_FLOAT,
        RT_DOUBLE
    }

    enum BinSchemaRWord
    {
        RW_DOCUMENT = 1,
        RW_VERSION,
        RW_BDDINFO,
        RW_CREDITS,
        RW_COMMENTS,
        RW_LICENSE,
        RW_STRUCT,
        RW_TYPE,
        RW_DICTIONARY,
        RW_VIEW,
        RW_DIRECTORY,
        RW_POINTER,
        RW_IMPLICIT,
        RW_OPTIONAL,
        RW_ALLOWEMPTY,
        RW_RESTRICTIONS,
        RW_ACCEPTRULE,
        RW_CONVRULE,
        RW_CONTENT,
        RW_SOURCE,
        RW_INCLUDE,
        RW_NAMESPACE,
        RW_LOCATION,
        RW_DOTNET,
        RW_COM,
        RW_DLL
    }
    /// <summary>
    /// The order here is the order of the codes. ITEM_STRUCT is the last one and the only one that
    /// is not a single value kind.
    /// </summary>
    [System.Serializable]
    public enum BinTypeCode
    {
        ITEM_U8,
        ITEM_S8,
        ITEM_U16,
        ITEM_S16,
        ITEM_U32,
        ITEM_S32,
        ITEM_U64,
        ITEM_S64,
        ITEM_CHAR,
        ITEM_WCHAR,
        ITEM_FLOAT,
        ITEM_DOUBLE,
        /// <summary>
        /// Only this code makes BinSchema look up a structure by the type's name. In SetFlags, an
        /// array item keeps child positions in step with item positions only when its single type
        /// has some other code.
        /// </summary>
        ITEM_STRUCT
    }

    [System.Serializable]
    enum FuncType
    {
        FN_BOOLEAN,
        FN_NUMBER,
        FN_STRING,
        FN_U8,
        FN_S8,
        FN_U16,
        FN_S16,
        FN_U32,
        FN_S32,
        FN_U64,
        FN_S64,
        FN_SINGLE,
        FN_DOUBLE,
        FN_POWER,
        FN_COUNT,
        FN_SUM,
        FN_NAME,
        FN_TYPE,
        FN_ARRAYOF,
        FN_ISARRAY,
        FN_ISSTRUCT,
        FN_ISSCALAR,
        FN_FALSE,
        FN_TRUE,
        FN_NOT,
        FN_BITNOT,
        FN_UMINUS,
        FN_LAST,
        FN_POSITION,
        FN_SIZEOF,
        FN_LOOKUP,
        FN_INDEX,
        FN_LESS,
        FN_MORE,
        FN_LESS_EQU,
        FN_MORE_EQU,
        FN_EQU,
        FN_NE,
        FN_PLUS,
        FN_MINUS,
        /// <summary>
        /// With no arguments, this is what BinSchema compiles the dimension '*' to, meaning any
        /// size.
        /// </summary>
        FN_MUL,
        FN_DIV,
        FN_REM,
        FN_XOR,
        FN_LSHIFT,
        FN_RSHIFT,
        FN_LAND,
        FN_LOR,
        FN_ISWS,
        FN_ISDIGIT,
        FN_ISLETTER,
        FN_ISLETTERORDIGIT,
        FN_ISPUNCTUATION,
        FN_TOUPPER,
        FN_TOLOWER,
        FN_VARIANT,
        /// <summary>
        /// The values jump here from 55 to 100, and to 200 at FN_USER, so these members do not
        /// follow on from the ones above.
        /// </summary>
        FN_ARRAY = 100,
        FN_CHOICE,
        FN_SLICE,
        FN_ALTERVIEW,
        FN_AND,
        FN_OR,
        FN_USER = 200
    }

    internal enum FuncOptimizable {
        OPT_NONE = 0,
        OPT_LEFT,
        OPT_RIGHT,
        OPT_FULL
    }

    [System.Serializable]
    enum RefElType {
        REF_ROOT = 0,
        REF_PARENT,
        REF_PRECEDING,
        REF_FOLLOWING,
        REF_ANCESTOR,
        /// <summary>
        /// This step, REF_DESCENDANT_OR_SELF and REF_CHILD make CollectReferences treat a rule as
        /// reading all children. SetFlags then marks the last item IsMemberLast and the structure
        /// self-dependent.
        /// </summary>
        REF_DESCENDANT,
        REF_ANCESTOR_OR_SELF,
        REF_DESCENDANT_OR_SELF,
        REF_FOLLOWING_SIBLING,
        REF_PRECEDING_SIBLING,
        REF_FIRST_FOLLOWING_SIBLING,
        REF_LAST_PRECEDING_SIBLING,
        REF_CHILD,
        REF_CURRENT,
        REF_CONTEXT,
        /// <summary>
        /// A field step is the only kind that ResolveFields gives an item position (idx), and the
        /// only one whose name CollectReferences records.
        /// </summary>
        REF_FIELD,
        /// <summary>
        /// After a field that is an array, ResolveFields lets one index step through and stays in
        /// the same structure. CollectReferences also walks into the index expression when there is
        /// one.
        /// </summary>
        REF_INDEX,
        /// <summary>
        /// CollectReferences walks into the function of this step, so names used in its arguments
        /// count as references too.
        /// </summary>
        REF_FUNC
    }

    /// <summary>
    /// Each flag is a single bit, so several can be combined in one value.
    /// </summary>
    [System.Flags]
    [System.Serializable]
    enum RefFlags {
        FL_NOTHING = 0x0000,
        FL_FIELDS = 0x0001,
        FL_ROOT = 0x0002,
        FL_TYPEREF = 0x0004,
        FL_LAST = 0x0008,
        FL_ARRAY = 0x0010
    }

    /// <summary>
    /// Namespace types
    /// </summary>
    [System.Serializable]
    public enum NameSpaceType
    {
        /// <summary>
        /// No namespace
        /// </summary>
        NAMESPACE_NONE = 0,
        /// <summary>
        /// .NET namespace
        /// </summary>
        NAMESPACE_DOTNET,
        /// <summary>
        /// COM namespace
        /// </summary>
        NAMESPACE_COM,
        /// <summary>
        /// DLL namespace
        /// </summary>
        NAMESPACE_DLL
    }

    /// <summary>
    /// BinNode Types
    /// </summary>
    public enum BinNodeType
    {
        /// <summary>
        /// GetNativeView formats a VALUE as one string and a VALUEARRAY as one line per element. It
        /// shows a placeholder for every other node type.
        /// </summary>
        VALUE,
        VALUEARRAY,
        STRUCT,
        DOCUMENT,
        CALCVALUE,
        COLLECTION,
    }

    /// <summary>
    /// BinPathNode Types
    /// </summary>
    public enum BinPathNodeType
    {
        /// <summary>
        /// Any node type
        /// </summary>
        ALL,
        /// <summary>
        /// Bin Value node type
        /// </summary>
        VALUE,
        /// <summary>
        /// Bin value array node type
        /// </summary>
        VALUEARRAY,
        /// <summary>
        /// Bin struct node type
        /// </summary>
        STRUCT,
        /// <summary>
        /// Root node type
        /// </summary>
        ROOT
    }
}
