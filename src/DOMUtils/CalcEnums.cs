/*
 * Codes for the calculator. Operators go to ICalcHandler.AddOperator, punctuation codes start at
 * 100, and operand flags go with operands and with the ends of indexes and functions.
 */
namespace Gartalia.DOMUtils
{
    internal enum CalcOP
    {
        OP_NOOP = 0,
        OP_FUNC,
        OP_LESS,
        OP_LESS_EQU,
        OP_MORE,
        OP_MORE_EQU,
        OP_EQU,
        OP_NE,
        OP_LSHIFT,
        OP_RSHIFT,
        OP_PLUS,
        OP_MINUS,
        OP_MUL,
        OP_DIV,
        OP_REM,
        OP_AND,
        OP_OR,
        OP_XOR,
        OPL_AND,
        OPL_OR,
        OPT_QUEST,
        OPT_VARIANT
    }

    internal enum CalcPunct
    {
        /// <summary>
        /// Starting at 100 keeps punctuation codes apart from the operator codes, which run from 0
        /// to 21.
        /// </summary>
        PUNCT_OPEN_BRACE = 100,
        PUNCT_CLOSE_BRACE,
        PUNCT_OPEN_BRACKET,
        PUNCT_CLOSE_BRACKET,
        PUNCT_PERIOD,
        PUNCT_COMMA,
        PUNCT_EXCL,
        PUNCT_TILDE,
        PUNCT_COLON,
        PUNCT_DQUOTE,
        PUNCT_SQUOTE
    }

    internal enum OperandFlags
    {
        OP_NOTHING = 0,
        OP_STRING,
        OP_CHAR,
        OP_PERIOD
    }
}
