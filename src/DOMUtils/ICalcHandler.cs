/*
 * Receives a parsed calculation as a series of calls for operands, operators, the start and end of
 * indexes and functions, and arguments.
 */
using Gartalia.BinaryDOM;
using System;

namespace Gartalia.DOMUtils
{
    internal interface ICalcHandler
    {
        void AddOperator(CalcOP op);
        void AddOperand(String name, OperandFlags flags);
        void BeginIndex();
        void EndIndex(OperandFlags flags);
        void BeginFunction(String nspace, String name);
        void EndFunction(OperandFlags flags);
        void Argument();
    }
}
