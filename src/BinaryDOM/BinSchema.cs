using System;
using System.Collections.Generic;
using System.IO;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
    [Flags]
    [System.Serializable]
    enum TypeFlags : int
    {
        /// <summary>
        /// The values are single bits meant to be OR-ed together. TYPE_NONE means no flags.
        /// </summary>
        TYPE_NONE = 0x0000,
        TYPE_HAVENT_IMPLICITS = 0x0001,
        TYPE_SELF_DEPENDENT = 0x0002,
        TYPE_ROOT = 0x0004,
        TYPE_PRIVATE = 0x0008,
        TYPE_OPTIMIZED = 0x0010
    }

    [Flags]
    [System.Serializable]
    enum ItemFlags : int
    {
        /// <summary>
        /// Single-bit flags. There is no zero member, so an empty combination has no name.
        /// </summary>
        ITM_MEMBER_GLOBAL = 0x0001,
        ITM_MEMBER_LOCAL = 0x0002,
        ITM_MEMBER_LAST = 0x0004,
        ITM_IMPLICIT = 0x0008,
        ITM_OPTIONAL = 0x0010,
        ITM_ALLOWEMPTY = 0x0020
    }

    /// <summary>
    /// A binary schema read from schema text: its structures and documents, views, namespaces,
    /// dictionaries and directory elements.
    /// </summary>
    public class BinSchema
    {
        private BinValidationEventHandler link_handler;
        private bool link_errors;

        private BinSchema()
        {
            Credits = string.Empty;
            Comments = string.Empty;
            License = string.Empty;
            Structures = new List<BinSchemaStruct>();
            Views = new List<BinSchemaView>();
            Namespaces = new List<BinSchemaNamespace>();
            Dictionaries = new List<BinSchemaDictionary>();
            Directory = new List<BinSchemaDirectoryElement>();
        }

        /// <summary>
        /// Parses the text with the reader, then links what the parser stored: structure types
        /// are found by name, rule and dimension texts compiled, view namespaces found and the
        /// reading flags set. Every error goes to the handler; the schema comes back in any case
        /// and IsValid tells whether none was reported. Without a handler the first error throws.
        /// </summary>
        /// <exception cref="BinSchemaException"></exception>
        public static BinSchema Read(IBinSchemaReader reader, TextReader trd, BinValidationEventHandler handler)
        {
            BinSchema schema = new BinSchema();
            if (handler != null)
            {
                schema.link_handler = (sender, e) =>
                {
                    if (e.Severity == SeverityType.Error)
                        schema.link_errors = true;
                    handler(sender, e);
                };
            }
            reader.Parse(trd, schema, schema.link_handler);
            schema.Link();
            schema.IsValid = !schema.link_errors;
            schema.link_handler = null;
            return schema;
        }

        /// <summary>
        /// True when reading reported no error.
        /// </summary>
        public bool IsValid { get; private set; }

        public string Credits { get; set; }
        public string Comments { get; set; }
        public string License { get; set; }
        public int Version { get; set; }

        /// <summary>
        /// Structures and documents in source order, included (private) ones too.
        /// </summary>
        public List<BinSchemaStruct> Structures { get; }
        public List<BinSchemaView> Views { get; }
        public List<BinSchemaNamespace> Namespaces { get; }
        public List<BinSchemaDictionary> Dictionaries { get; }
        public List<BinSchemaDirectoryElement> Directory { get; }

        /// <summary>
        /// The public documents in source order.
        /// </summary>
        public BinSchemaDocumentEnumerator Documents => new BinSchemaDocumentEnumerator(Structures);

        /// <summary>
        /// Finds a structure or document by name, null when there is none.
        /// </summary>
        public BinSchemaStruct FindStructure(string name) => Structures.Find(s => s.Name == name);

        public BinSchemaView FindView(string name) => Views.Find(v => v.Name == name);

        public BinSchemaNamespace FindNamespace(string name) => Namespaces.Find(n => n.Name == name);

        public BinSchemaDirectoryElement FindDirectory(string name) => Directory.Find(d => d.Name == name);

        /// <summary>
        /// Checks an expression against the static type of its context node: the field steps
        /// whose structure is known get their item position, which the query uses while the
        /// children of a node follow its items one to one.
        /// </summary>
        internal void CheckExpression(BinNode context, BinPathExpression expr)
        {
            BinSchemaStruct str = context?.SchemaInfo?.SchemaType?.Structure;
            if (str != null && expr?.expression != null)
                ResolveFields(expr.expression, str);
        }

        #region Checking

        private static void ResolveFields(ExprEl expr, BinSchemaStruct str)
        {
            if (expr is ExprElFunc func)
            {
                // Arguments are computed in the same context as the function.
                foreach (ExprEl arg in func.args)
                    ResolveFields(arg, str);
            }
            else if (expr is ExprElPath path)
            {
                bool array = false;
                foreach (RefEl step in path.path)
                {
                    if (str == null)
                        break;
                    if (step is RefElField field)
                    {
                        int i = str.Items.FindIndex(itm => itm.Name == field.name);
                        if (i < 0)
                            break;
                        field.idx = (uint)i;
                        BinSchemaItem item = str.Items[i];
                        array = item.ArrayDimensions.Length > 0;
                        str = (item.Types.Count == 1 && !item.Implicit) ? item.Types[0].Structure : null;
                    }
                    else if (step.type == RefElType.REF_INDEX && array)
                    {
                        // Indexing an array of structures selects elements of the same structure.
                        array = false;
                    }
                    else
                        break;
                }
            }
        }

        #endregion

        #region Linking

        private void Link()
        {
            foreach (BinSchemaStruct str in Structures)
            {
                foreach (BinSchemaItem item in str.Items)
                {
                    foreach (BinSchemaType type in item.Types)
                        LinkType(type, item, str.Name + "." + item.Name);
                    int line = item.Types.Count > 0 ? item.Types[0].LineNumber : -1;
                    item.rep = Compile(item.ArrayDimensions, true, item, str.Name + "." + item.Name, line);
                    item.restrictions = Compile(item.Restrictions, false, item, str.Name + "." + item.Name, line);
                }
                str.rule = Compile(str.AcceptRule, false, str, str.Name, -1);
            }

            foreach (BinSchemaView view in Views)
            {
                int line = view.Type != null ? view.Type.LineNumber : -1;
                LinkType(view.Type, view, "view " + view.Name);
                view.rep = Compile(view.ArrayDimensions, true, view, "view " + view.Name, line);
                view.rule = Compile(view.ConversionRule, false, view, "view " + view.Name, -1);
                if (view.NameSpace.Length > 0)
                {
                    view.nspace = FindNamespace(view.NameSpace);
                    if (view.nspace == null)
                        Error(view, "Unknown namespace '" + view.NameSpace + "' in view " + view.Name, -1);
                }
                if (view.SourceStruct.Length > 0 && FindStructure(view.SourceStruct) == null)
                    Error(view, "Unknown structure '" + view.SourceStruct + "' in view " + view.Name, -1);
            }

            foreach (BinSchemaDirectoryElement el in Directory)
            {
                int line = el.Type != null ? el.Type.LineNumber : -1;
                LinkType(el.Type, el, "directory " + el.Name);
                el.rep = Compile(el.ArrayDimensions, true, el, "directory " + el.Name, line);
                el.pointer = Compile(el.PointerRule, false, el, "directory " + el.Name, -1);
                el.rule = Compile(el.AcceptRule, false, el, "directory " + el.Name, -1);
            }

            // The flags look into the structures of implicit items, so all types are found first.
            foreach (BinSchemaStruct str in Structures)
                SetFlags(str);
        }

        /// <summary>
        /// Finds the structure of a structure type by its name.
        /// </summary>
        private void LinkType(BinSchemaType type, BinSchemaObject owner, string where)
        {
            if (type != null && type.TypeCode == BinTypeCode.ITEM_STRUCT && type.Structure == null)
            {
                type.Structure = FindStructure(type.Name);
                if (type.Structure == null)
                    Error(owner, "Unknown structure '" + type.Name + "' in " + where, type.LineNumber);
            }
        }

        /// <summary>
        /// Compiles rule or dimension text; empty text gives null, and the dimension "*" the
        /// argumentless multiplication that stands for any size.
        /// </summary>
        private ExprEl Compile(string text, bool dimension, BinSchemaObject owner, string where, int line)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            if (dimension && text == BinSchemaUtils.ARRAY_SIGN)
                return new ExprElFunc(FuncType.FN_MUL);
            try
            {
                return BinPathExpression.Compile(text).expression;
            }
            catch (CompileException e)
            {
                Error(owner, "Incorrect expression '" + text + "' in " + where + ": " + e.Message, line);
                return null;
            }
        }

        private void Error(BinSchemaObject obj, string msg, int line)
        {
            BinSchemaException ex = new BinSchemaException(obj, msg, line);
            if (link_handler == null)
                throw ex;
            link_handler(this, new BinValidationEventArgs(ex, SeverityType.Error));
        }

        /// <summary>
        /// Sets the reading flags of a structure. A rule that refers to the structure's own items
        /// makes it self-dependent and is checked after the last of them (IsMemberLast); a
        /// document rule that refers to none is checked after the last item. Child positions
        /// follow item positions only without implicit items, arrays of structures or
        /// alternatives, and data heaps (a directory may split those).
        /// </summary>
        private static void SetFlags(BinSchemaStruct str)
        {
            str.IsHaventImplicits = str.Items.TrueForAll(item =>
                !item.Implicit
                && (item.ArrayDimensions.Length == 0
                    || (item.Types.Count == 1 && item.Types[0].TypeCode != BinTypeCode.ITEM_STRUCT))
                && !item.AnnotationValueExists(BinSchemaUtils.DATAHEAP)
                && !item.Types.Exists(t => t.Structure != null && t.Structure.AnnotationValueExists(BinSchemaUtils.DATAHEAP)));

            if (str.rule == null || str.Items.Count == 0)
                return;
            HashSet<string> names = new HashSet<string>();
            bool children = false;
            CollectReferences(str.rule, names, ref children);
            int last = -1;
            for (int i = 0; i < str.Items.Count; i++)
            {
                if (children || Provides(str.Items[i], names, new HashSet<BinSchemaStruct>()))
                    last = i;
            }
            if (last >= 0)
            {
                str.IsSelfDependent = true;
                str.Items[last].IsMemberLast = true;
            }
            else if (str.IsDocument)
                str.Items[str.Items.Count - 1].IsMemberLast = true;
        }

        /// <summary>
        /// Whether the item, or for an implicit item one of its structure's items (whose nodes
        /// go into the parent), has one of the names.
        /// </summary>
        private static bool Provides(BinSchemaItem item, HashSet<string> names, HashSet<BinSchemaStruct> seen)
        {
            if (names.Contains(item.Name))
                return true;
            if (item.Implicit)
            {
                foreach (BinSchemaType type in item.Types)
                {
                    if (type.Structure != null && seen.Add(type.Structure))
                    {
                        foreach (BinSchemaItem sub in type.Structure.Items)
                        {
                            if (Provides(sub, names, seen))
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the field names an expression refers to; children is set when it steps into
        /// the children of a node without naming them.
        /// </summary>
        private static void CollectReferences(ExprEl expr, HashSet<string> names, ref bool children)
        {
            if (expr is ExprElFunc func)
            {
                foreach (ExprEl arg in func.args)
                    CollectReferences(arg, names, ref children);
            }
            else if (expr is ExprElPath path)
            {
                foreach (RefEl step in path.path)
                {
                    switch (step.type)
                    {
                        case RefElType.REF_FIELD:
                            names.Add(((RefElField)step).name);
                            break;
                        case RefElType.REF_INDEX:
                            if (((RefElIndex)step).expr != null)
                                CollectReferences(((RefElIndex)step).expr, names, ref children);
                            break;
                        case RefElType.REF_FUNC:
                            CollectReferences(((RefElFunc)step).func, names, ref children);
                            break;
                        case RefElType.REF_CHILD:
                        case RefElType.REF_DESCENDANT:
                        case RefElType.REF_DESCENDANT_OR_SELF:
                            children = true;
                            break;
                    }
                }
            }
        }

        #endregion
    }
}
