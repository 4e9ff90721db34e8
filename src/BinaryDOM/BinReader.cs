using System;
using System.Collections.Generic;
using System.IO;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
#if NOPUBLIC
    internal class BinReader
#else
    public class BinReader
#endif
    {
        #region Constructor

        public BinReader()
        {
            SchemaUtils.CheckLicense();
            errors = new List<BinEventArgs>();
            pointers = new List<BinValue>();
        }

        #endregion

        #region Private methods

        private void Error(string str)
        {
            Error(CurObj, str);
        }

        private void Warning(string str)
        {
            Warning(CurObj, str);
        }


        private void Error(BinNode obj, string str)
        {
            errors.Add(new BinEventArgs(new BinException(obj, str, buffer.Position), SeverityType.Error));
        }
        private void ErrorPreCheck(string str)
        {
            errors.Add(new BinEventArgs(new BinException(null, str, -1), SeverityType.Error));
        }


        private void Warning(BinNode obj, string str)
        {
            errors.Add(new BinEventArgs(new BinException(obj, str, buffer.Position), SeverityType.Warning));
        }


        private void Info(BinNode obj, string str)
        {
            errors.Add(new BinEventArgs(new BinException(obj, str, buffer.Position), SeverityType.Info));
        }

        private void DebugInfo(BinNode obj, string str)
        {
            if (Handler != null)
            {
                var bea = new BinEventArgs(new BinException(obj, str, buffer.Position), SeverityType.Debug);
                Handler(this, bea);
            }
        }

        private void ThrowErrors()
        {
            if (Handler != null)
            {
                foreach (BinEventArgs bea in errors)
                {
                    Handler(this, bea);
                }
            }
            else
            {
                for (int i = errors.Count - 1; i >= 0; --i)
                {
                    if (errors[i].Severity == SeverityType.Error)
                    {
                        BinException exception = errors[i].Exception;
                        CancelErrors();
                        throw exception;
                    }
                }
            }
            CancelErrors();
        }

        private void CancelErrors()
        {
            errors.Clear();
        }

        #endregion

        #region Public properties

        public bool DetectDependencies { get; set; }

        #endregion

        #region Public methods

        public bool Parse(BinDocument doc, Stream str, BinEventHandler han)
        {
            BinSchema schema = doc.Schema;
            Handler = han;

            if (schema == null)
            {
                ErrorPreCheck("Document does not contain a schema");
                ThrowErrors();
                return false;
            }
            if (!schema.IsValid)
            {
                ErrorPreCheck("Schema is invalid");
                ThrowErrors();
                return false;
            }
            if (doc.Count != 0)
            {
                ErrorPreCheck("Document is not empty");
                ThrowErrors();
                return false;
            }
            buffer = new BinReaderBuffer(str);
            query = new BinDomQuery
            {
                DetectDependencies = DetectDependencies,
            };

            bool state = false;
            foreach(var docType in schema.Documents)
            {
                // Once a description fits, the errors of those tried before it are dropped.
                int failed = errors.Count;
                if (FillRootType(doc, docType))
                {
                    errors.RemoveRange(0, failed);
                    state = true;
                    break;
                }
            }
            if (!state)
            {
                Error("Content does not correspond any descriptions");
            }
            else
            {
                MakeDirectory(doc);
            }
            query = null;
            buffer.Dispose();
            buffer = null;
            CurObj = null;
            CurItem = null;
            pointers.Clear();
            ThrowErrors();
            Handler = null;
            return state;
        }

        public bool ParseStructure(BinStruct node, Stream str, BinEventHandler han)
        {
            bool retval;
            Handler = han;

            if ((node.SchemaInfo == null) || (node.SchemaInfo.SchemaType == null))
            {
                ErrorPreCheck("Structure does not contain metainformation");
                ThrowErrors();
                return false;
            }
            if (node.Count != 0)
            {
                ErrorPreCheck("Structure is not empty");
                ThrowErrors();
                return false;
            }
            buffer = new BinReaderBuffer(str);
            query = new BinDomQuery
            {
                DetectDependencies = DetectDependencies,
            };

            retval = FillSeparateType(node);
            query = null;
            buffer.Dispose();
            buffer = null;
            CurObj = null;
            CurItem = null;
            pointers.Clear();
            ThrowErrors();
            Handler = null;
            return retval;
        }

        private void ParseStructure(BinStruct node, Stream str)
        {
            buffer.UnderlyingStream = str;
            FillSeparateType(node);
            CurObj = null;
            CurItem = null;
            ThrowErrors();
        }
        #endregion

        #region Private methods

        private bool FillRootType(BinDocument RootObj, BinSchemaDocument doc)
        {
            bool retval = true;
            CurObj = RootObj;
            var si = new BinSchemaInfo(null, new BinSchemaType(doc), false);
            RootObj.SchemaInfo = si;
            RootObj.Position = buffer.Position;
            RootObj.DataSource = buffer.UnderlyingStream;
            DebugInfo(CurObj, "Entered document");
            foreach (var item in doc.Items)
            {
                CurItem = item;
                retval = FillItem();
                if (!retval)
                {
                    RootObj.ItemRejected = true;
                    if (!CurItem.Optional)
                    {
                        Error("Non-optional item missed");
                        break;
                    }
                    else
                    {
                        CancelErrors();
                        retval = true;
                    }
                }
                if ((doc.rule != null) && (CurItem.IsMemberLast) && (!query.QueryToBool(RootObj, new BinPathExpression(doc.rule))))
                {
                    Error("Document did not pass expression check");
                    retval = false;
                    break;
                }
            }
            if (RootObj.Count == 0)
            {
                Error("Document is empty");
                retval = false;
            }
            if (retval)
            {
                si.Validity = true;
            }
            else
            {
                buffer.Reject(RootObj);
                RootObj.RemoveAll();
            }
            DebugInfo(CurObj, "Left document - " + retval.ToString());
            return retval;
        }

        private bool FillSeparateType(BinStruct typ)
        {
            bool retval = true, Skip = false;
            CurObj = typ;
            CurObj.Position = buffer.Position;
            CurObj.DataSource = buffer.UnderlyingStream;
            var sstyp = typ.SchemaInfo.SchemaType.Structure;

            DebugInfo(CurObj, "Entered structure");
            if (sstyp.rule != null)
            {
                if (!sstyp.IsSelfDependent)
                {
                    if (!query.QueryToBool(CurObj, new BinPathExpression(sstyp.rule)))
                    {
                        Error("Structure did not pass expression check");
                        DebugInfo(CurObj, "Left structure - false");
                        return false;
                    }
                    Skip = true;
                }
            }
            else
            {
                Skip = true;
            }
            foreach (var item in sstyp.Items)
            {
                CurItem = item;
                retval = FillItem();
                if (!retval)
                {
                    CurObj.ItemRejected = true;
                    if (!CurItem.Optional)
                    {
                        Error("Non-optional item missed");
                        break;
                    }
                    else
                    {
                        CancelErrors();
                        retval = true;
                    }
                }
                if ((!Skip) && (sstyp.rule != null) && (CurItem.IsMemberLast))
                {
                    if (!query.QueryToBool(CurObj, new BinPathExpression(sstyp.rule)))
                    {
                        Error("Structure did not pass expression check");
                        retval = false;
                        break;
                    }
                    Skip = true;
                }
            }
            if (CurObj.Count == 0)
            {
                Error("Structure is empty");
                retval = false;
            }
            if (retval)
            {
                ((BinSchemaInfo)CurObj.SchemaInfo).Validity = true;
            }
            else
            {
                buffer.Reject(CurObj);
            }
            DebugInfo(CurObj, "Left structure - " + retval.ToString());
            return retval;
        }

        private bool FillType(BinSchemaType typ)
        {
            bool retval = true;
            if (!buffer.Empty)
            {
                bool Skip = false;
                BinStruct TmpObj = CurObj;
                CurObj = new BinStruct();
                var si = new BinSchemaInfo(CurItem, typ, false);
                CurObj.SchemaInfo = si;
                CurObj.Position = buffer.Position;
                CurObj.DataSource = buffer.UnderlyingStream;
                TmpObj.AppendChild(CurObj);
                var sstyp = typ.Structure;

                DebugInfo(CurObj, "Entered structure");
                if (sstyp.rule != null)
                {
                    if (!sstyp.IsSelfDependent)
                    {
                        if (!query.QueryToBool(CurObj, new BinPathExpression(sstyp.rule)))
                        {
                            Error("Structure did not pass expression check");
                            TmpObj.RemoveLastChild();
                            CurObj = TmpObj;
                            DebugInfo(CurObj, "Left structure - false");
                            return false;
                        }
                        Skip = true;
                    }
                }
                else
                {
                    Skip = true;
                }
                var SubItem = CurItem;
                foreach (var item in sstyp.Items)
                {
                    CurItem = item;
                    retval = FillItem();
                    if (!retval)
                    {
                        CurObj.ItemRejected = true;
                        if (!CurItem.Optional)
                        {
                            Error("Non-optional item missed");
                            break;
                        }
                        else
                        {
                            CancelErrors();
                            retval = true;
                        }
                    }
                    if ((!Skip) && (sstyp.rule != null) && (CurItem.IsMemberLast))
                    {
                        if (!query.QueryToBool(CurObj, new BinPathExpression(sstyp.rule)))
                        {
                            Error("Structure did not pass expression check");
                            retval = false;
                            break;
                        }
                        Skip = true;
                    }
                }
                if ((retval) && (CurObj.Count == 0))
                {
                    string msg = "Structure is empty";
                    if (SubItem.AllowEmpty)
                    {
                        Warning(msg);
                    }
                    else
                    {
                        Error(msg);
                        retval = false;
                    }
                }
                if ((retval) && (SubItem.restrictions != null) && (!query.QueryToBool(CurObj, new BinPathExpression(SubItem.restrictions))))
                {
                    Error("Restrictions rule failed");
                    retval = false;
                }
                if (retval)
                {
                    si.Validity = true;
                }
                else
                {
                    buffer.Reject(CurObj);
                    TmpObj.RemoveLastChild();
                }
                CurObj = TmpObj;
                CurItem = SubItem;
                DebugInfo(CurObj, "Left structure - " + retval.ToString());
            }
            else
            {
                retval = false;
            }
            return retval;
        }

        private bool FillTypeImplicit(BinSchemaType typ)
        {
            bool retval;
            long pos = CurObj.Count;
            if ((retval = FillType(typ)) && ((CurObj.Count - pos) > 0))
            {
                HugeListNode<BinNode> last = CurObj.ChildNodes.Last;
                foreach (BinNode child in last.Value.ChildNodes)
                {
                    CurObj.AppendChild(child);
                }
                CurObj.ChildNodes.Remove(last);
                Info(last.Value, "Implicit node content included into its parent structure");
            }
            return retval;
        }

        private bool FillItem()
        {
            bool retval;
            if (CurItem.rep != null)
            {
                long arrayMax;
                BinNodeList sizedBy = null;
                HugeListNode<BinNode> last = CurObj.ChildNodes.Last;
                if (BinSchemaUtils.IsAny(CurItem.rep))
                {
                    arrayMax = long.MaxValue;
                }
                else
                {
                    // The size query records the nodes it read on CurObj; they belong to the array.
                    BinNodeList deps = CurObj.Dependencies;
                    CurObj.Dependencies = null;
                    arrayMax = query.QueryToNumber(CurObj, new BinPathExpression(CurItem.rep));
                    (sizedBy, CurObj.Dependencies) = (CurObj.Dependencies, deps);
                }
                if (arrayMax > 0)
                {
                    if (CurItem.Types.Count > 1)
                    {
                        retval = FillArrayEnums(arrayMax);
                    }
                    else if (CurItem.Types[0].TypeCode == BinTypeCode.ITEM_STRUCT)
                    {
                        retval = FillArrayUserType(arrayMax);
                    }
                    else if (CurItem.restrictions != null)
                    {
                        retval = FillArrayHardTypeRestricted(arrayMax, new BinPathExpression(CurItem.restrictions));
                    }
                    else
                    {
                        retval = FillArrayHardType(arrayMax);
                    }
                }
                else if (CurItem.AllowEmpty)
                {
                    if ((CurItem.Types.Count == 1) && (CurItem.Types[0].TypeCode != BinTypeCode.ITEM_STRUCT))
                    {
                        CreateArrayHardType();
                    }
                    Warning("Calculated size of array is zero");
                    retval = true;
                }
                else
                {
                    Error("Calculated size of array is zero");
                    retval = false;
                }
                if (sizedBy is not null)
                {
                    for (var child = last is null ? CurObj.ChildNodes.First : last.Next; child is not null; child = child.Next)
                    {
                        child.Value.Dependencies ??= new BinNodeList();
                        foreach (BinNode dep in sizedBy)
                        {
                            if (!child.Value.Dependencies.Contains(dep))
                                child.Value.Dependencies.Add(dep);
                        }
                    }
                }
            }
            else if (CurItem.Types.Count > 1)
            {
                retval = FillEnum();
            }
            else
            {
                BinSchemaType st = CurItem.Types[0];
                if (st.TypeCode == BinTypeCode.ITEM_STRUCT)
                {
                    if (CurItem.Implicit)
                    {
                        retval = FillTypeImplicit(st);
                    }
                    else
                    {
                        retval = FillType(st);
                    }
                }
                else
                {
                    retval = FillHardType(st);
                }
            }
            return retval;
        }

        private bool FillArrayEnums(long ArraySize)
        {
            query.StartIndex();
            bool retval;
            long i;
            for (i = 0; i < ArraySize; ++i)
            {
                query.Index = i;
                if (!FillEnum())
                {
                    break;
                }
            }
            query.EndIndex();
            if (ArraySize == long.MaxValue)
            {
                if (i == 0)
                {
                    Error("Empty array");
                    retval = false;
                }
                else
                {
                    retval = true;
                }
            }
            else
            {
                retval = ((ArraySize - i) == 0);
                if (!retval)
                {
                    Error("Unexpected end of array");
                }
            }
            if (retval)
            {
                CancelErrors();
            }
            return retval;
        }

        private bool FillArrayUserType(long ArraySize)
        {
            bool retval;
            var typ = CurItem.Types[0];
            query.StartIndex();
            long i;
            for (i = 0; i < ArraySize; ++i)
            {
                query.Index = i;
                if (CurItem.Implicit)
                {
                    if (!FillTypeImplicit(typ))
                        break;
                }
                else
                {
                    if (!FillType(typ))
                        break;
                }
            }
            query.EndIndex();
            if (ArraySize == long.MaxValue)
            {
                if (i == 0)
                {
                    Error("Empty array");
                    retval = false;
                }
                else
                {
                    retval = true;
                }
            }
            else
            {
                retval = ((ArraySize - i) == 0);
                if (!retval)
                {
                    Error("Unexpected end of array");
                }
            }
            if (retval)
            {
                CancelErrors();
            }
            return retval;
        }

        private void CreateArrayHardType()
        {
            var st = CurItem.Types[0];
            var var = new BinValueArray(st.TypeCode.BinTypeCode2TypeCode(), 0)
            {
                BigEndian = st.BigEndian,
                SchemaInfo = new BinSchemaInfo(CurItem, st, true),
                Position = buffer.Position
            };
            CurObj.AppendChild(var);
        }

        private bool FillArrayHardType(long ArraySize)
        {
            bool retval;
            if (!buffer.Empty)
            {
                var st = CurItem.Types[0];
                var var = new BinValueArray(st.TypeCode.BinTypeCode2TypeCode(), buffer.UnderlyingStream, buffer.Position, ArraySize)
                {
                    BigEndian = st.BigEndian
                };
                var si = new BinSchemaInfo(CurItem, st, true);
                var.SchemaInfo = si;
                var.Position = buffer.Position;
                if (!buffer.FillArray(var))
                {
                    Warning(var, "Unexpected end of file");
                }
                if (var.Count > 0)
                {
                    if (ArraySize == long.MaxValue)
                    {
                        retval = true;
                    }
                    else
                    {
                        retval = ((ArraySize - var.Count) == 0);
                        if (!retval)
                        {
                            buffer.Reject(var);
                            Error(var, "Unexpected end of array");
                        }
                    }
                }
                else
                {
                    string msg = "Empty array";
                    if ((ArraySize == long.MaxValue) && (CurItem.AllowEmpty))
                    {
                        Warning(var, msg);
                        retval = true;
                    }
                    else
                    {
                        Error(var, msg);
                        retval = false;
                    }
                }
                if (retval)
                {
                    si.Validity = true;
                    CurObj.AppendChild(var);
                }
            }
            else
            {
                retval = false;
            }
            return retval;
        }

        private bool FillArrayHardTypeRestricted(long ArraySize, BinPathExpression bpe)
        {
            bool retval;
            if (!buffer.Empty)
            {
                var st = CurItem.Types[0];
                TypeCode tc = st.TypeCode.BinTypeCode2TypeCode();
                var var = new BinValueArray(tc, ArraySize)
                {
                    BigEndian = st.BigEndian
                };
                var si = new BinSchemaInfo(CurItem, st, true);
                var.SchemaInfo = si;
                var.Position = buffer.Position;
                var last = CurObj.ChildNodes.Last;
                query.StartIndex();
                query.DetectDependencies = false;
                long index;
                BinValue Val;
                for (index = 0; index < ArraySize; ++index)
                {
                    query.Index = index;
                    Val = new BinValue(tc)
                    {
                        BigEndian = var.BigEndian
                    };
                    if (!buffer.FillTo(Val.Value))
                    {
                        Warning(Val, "Unexpected end of file");
                        break;
                    }
                    CurObj.AppendChild(Val);
                    if (!query.QueryToBool(Val, bpe))
                    {
                        Warning(Val, "Restrictions rule failed");
                        buffer.Reject(Val);
                        CurObj.RemoveLastChild();
                        break;
                    }
                }
                query.DetectDependencies = DetectDependencies;
                query.EndIndex();
                HugeListNode<BinNode> t;
                if (index > 0)
                {
                    if (ArraySize == long.MaxValue)
                    {
                        retval = true;
                    }
                    else
                    {
                        retval = ((ArraySize - index) == 0);
                        if (!retval)
                        {
                            Error(var, "Unexpected end of array");
                        }
                    }
                }
                else
                {
                    string msg = "Empty array";
                    if ((ArraySize == long.MaxValue) && (CurItem.AllowEmpty))
                    {
                        Warning(var, msg);
                        retval = true;
                    }
                    else
                    {
                        Error(var, msg);
                        retval = false;
                    }
                }
                t = last == null ? CurObj.ChildNodes.First : last.Next;
                if (retval)
                {
                    if (index > 0)
                    {
                        do
                        {
                            t.Value.ParentNode = null;
                            var.AddValues(((BinValue)t.Value).Value.GetValueArray());
                            var tmp = t.Next;
                            CurObj.ChildNodes.Remove(t);
                            t = tmp;
                        }
                        while(t != null);
                    }
                    si.Validity = true;
                    CurObj.AppendChild(var);
                    CancelErrors();
                }
                else
                {
                    if (index > 0)
                    {
                        do
                        {
                            t.Value.ParentNode = null;
                            buffer.Reject(t.Value);
                            var tmp = t.Next;
                            CurObj.ChildNodes.Remove(t);
                            t = tmp;
                        }
                        while (t != null);
                    }
                }
            }
            else
            {
                retval = false;
            }
            return retval;
        }


        private bool FillEnum()
        {
            bool retval = false;
            foreach (var st in CurItem.Types)
            {
                if (st.TypeCode == BinTypeCode.ITEM_STRUCT)
                {
                    if (CurItem.Implicit)
                    {
                        if (!FillTypeImplicit(st))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!FillType(st))
                        {
                            continue;
                        }
                    }
                    retval = true;
                    break;
                }
                else
                {
                    if (FillHardType(st))
                    {
                        retval = true;
                        break;
                    }
                }
            }
            if (!retval)
            {
                Error("None of enumeration members are accepted");
            }
            else
            {
                CancelErrors();
            }
            return retval;
        }

        private bool FillHardType(BinSchemaType typ)
        {
            if (!buffer.Empty)
            {
                var st = typ;
                var val = new BinValue(st.TypeCode.BinTypeCode2TypeCode())
                {
                    BigEndian = st.BigEndian
                };
                var si = new BinSchemaInfo(CurItem, st, false);
                val.SchemaInfo = si;
                val.Position = buffer.Position;
                if (buffer.FillTo(val.Value))
                {
                    si.Validity = true;
                    CurObj.AppendChild(val);
                    if (CurItem.restrictions != null)
                    {
                        if (!query.QueryToBool(val, new BinPathExpression(CurItem.restrictions)))
                        {
                            Error(val, "Restrictions rule failed");
                            buffer.Reject(val);
                            CurObj.RemoveLastChild();
                            return false;
                        }
                    }
                    if (CurItem.AnnotationValueExists("pointer"))
                    {
                        pointers.Add(val);
                    }
                    return true;
                }
                Error(val, "Unexpected end of file");
            }
            return false;
        }
        #endregion


        #region Internal links
        private BinStruct CurObj;
        private BinSchemaItem CurItem;
        private BinDomQuery query;
        private BinReaderBuffer buffer;
        private BinEventHandler Handler;
        private readonly List<BinEventArgs> errors;
        private readonly List<BinValue> pointers;
        #endregion


        #region Private methods

        private void MakeDirectory(BinDocument root)
        {
            query.DetectDependencies = false;
            for (int i = 0; i < pointers.Count; ++i)
            {
                var  ptr = pointers[i];
                var sd = root.Schema.FindDirectory(ptr.SchemaInfo.SchemaItem.GetAnnotationValue("pointer"));
                if (sd != null)
                {
                    if ( sd.rule == null || query.QueryToBool(ptr, new BinPathExpression(sd.rule)))
                    {
                        long pos = 0;
                        if (sd.pointer != null)
                        {
                            pos = query.QueryToNumber( ptr,new BinPathExpression(sd.pointer));
                        }
                        else
                        {
                            pos = (long)ptr.Value;
                        }
                        var Node = root.FindNodeByPosition(pos);
                        for (; Node != null; Node = Node.ParentNode)
                        {
                            if 
                            (
                                (Node.NodeType == BinNodeType.VALUEARRAY
                                && Node.SchemaInfo != null 
                                && Node.SchemaInfo.SchemaItem == null)
                                || Node.SchemaInfo.AnnotationExists("dataheap")
                            )
                            {
                                break;
                            }
                            if (Node.Position != pos)
                            {
                                Node = null;
                                break;
                            }
                        }
                        Info(Node, "Applying directory " + sd.Name + " to object");
                        if (Node != null)
                        {
                            BinNode Part = null, End = null;
                            using (Stream  s = Node.InnerBinStream)
                            {
                                if (pos > Node.Position)
                                {
                                    if (Node.NodeType == BinNodeType.VALUEARRAY)
                                    {
                                        Part = BinDocument.CreateValueArray(TypeCode.Byte, pos - Node.Position, s);
                                        Part.Position = Node.Position;
                                        Part.SchemaInfo = new BinSchemaInfo(null, new BinSchemaType(BinTypeCode.ITEM_U8), true);
                                    }
                                    else
                                    {
                                        Error(Node, "Only type refinement allowed for this node");
                                        continue;
                                    }
                                }

                                BinNode Extracted = BinDocument.CreateNode(sd.Type, sd.rep, ptr);
                                if (Extracted.NodeType == BinNodeType.STRUCT)
                                {
                                    ParseStructure((BinStruct)Extracted, s);
                                }
                                else
                                {
                                    Extracted.ReadFrom(s, Handler);
                                }
                                Extracted.Position = pos;

                                long RealSize = Node.Position + Node.Size - (pos + Extracted.Size);
                                if (RealSize > 0)
                                {
                                    if (Node.NodeType == BinNodeType.VALUEARRAY)
                                    {
                                        End = BinDocument.CreateValueArray(TypeCode.Byte, RealSize, s);
                                        End.Position = pos + Extracted.Size;
                                        End.SchemaInfo = new BinSchemaInfo(null, new BinSchemaType(BinTypeCode.ITEM_U8), true);
                                    }
                                    else
                                    {
                                        Error(Node, "Only type refinement allowed for this node");
                                        continue;
                                    }
                                }
                                BinStruct Str = (BinStruct)Node.ParentNode;
                                if (Part != null)
                                {
                                    Str.InsertAfter(Part, Node);
                                    Str.InsertAfter(Extracted, Part);
                                }
                                else
                                {
                                    Str.InsertAfter(Extracted, Node);
                                }
                                if (End != null)
                                {
                                    Str.InsertAfter(End, Extracted);
                                }
                                Str.RemoveChild(Node);
                            }
                        }
                        else
                        {
                            Error(ptr, "Pointer points to a wrong location");
                        }
                    }
                }
                else
                {
                    Error(ptr, "Cannot find directory element");
                }
            }
            query.DetectDependencies = DetectDependencies;
        }
        #endregion
    }
}
