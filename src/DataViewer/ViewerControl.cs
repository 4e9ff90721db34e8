/*
 * Shows a tree of BinNode objects next to a read-only hex view of the bytes in the root's backing
 * store, plus a list of native values for the selected node. Setting RootNode clears old state,
 * builds the tree with AddOneLevel and attaches the store's stream to the hex box. Selection flows
 * both ways: choosing a tree node selects its bytes in the hex box, and moving the hex cursor
 * makes LookupBack select the deepest containing tree node. The m_treeSelectMode and
 * m_hexSelectMode flags stop each direction from undoing the other. Errors from this control,
 * helper utilities and nested alternative-view viewers all go out through the BinError event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Gartalia.BinaryDOM;
using Be.Windows.Forms;
using Gartalia.DataViewer.Properties;

using DOMUt = Gartalia.DOMUtils;

namespace Gartalia.DataViewer
{
    public partial class ViewerControl : UserControl
    {
        /// <summary>
        /// Signature of SelectedNodeChanged, which is raised from TreeBDOM_AfterSelect with the
        /// node that has just become SelectedBinNode.
        /// </summary>
        public delegate void SelectedNodeChangedEventHandler(object source, BinNode selectedNode);

        /// <summary>
        /// Maps each BinNode to the TreeNode built for it. AddOneLevel fills it and Clear empties
        /// it. UpdateDependencies uses it to find which tree nodes to highlight.
        /// </summary>
        private readonly Dictionary<BinNode, TreeNode> BinLookup = new Dictionary<BinNode, TreeNode>();
        /// <summary>
        /// Tree nodes currently highlighted as dependencies, kept so the next UpdateDependencies
        /// call can reset their colour before marking new ones.
        /// </summary>
        private readonly List<TreeNode> DependedTreeNodes = new List<TreeNode>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewerControl"/> class.
        /// </summary>
        public ViewerControl()
        {
            // Must run first, because the handler attached below and the ImageIndex override both
            // need the designer-created controls.
            InitializeComponent();
            // The tree follows the hex cursor.
            hexBox.SelectionStartChanged += (s, e) => LookupBack();
            // Overrides the designer's default index of 0; every node made by AddOneLevel passes
            // its own image indices.
            treeBDOM.ImageIndex = -1;
        }

        /// <summary>
        /// Gets or sets the root of a tree of nodes.
        /// </summary>
        /// <value>The root node.</value>
        public BinNode RootNode
        {
            get { return m_rootNode; }
            set
            {
                // Clear disposes the store of any previous root before the new one is attached, so
                // the control owns whichever store it currently shows.
                Clear();
                m_rootNode = value;
                if (m_rootNode != null)
                {
                    // The new root's InnerBin becomes the owned store that Clear will later
                    // dispose; a root with no InnerBin still gets a tree but no hex content.
                    m_store = m_rootNode.InnerBin;
                    TreeNode tn = AddOneLevel(m_rootNode);
                    treeBDOM.Nodes.Add(tn);
                    if (m_store != null)
                    {
                        // Hex offsets are relative to the start of this stream, which is why other
                        // methods add or subtract the root's Position when converting to node
                        // positions.
                        this.hexBox.ByteProvider = new DynamicFileByteProvider(m_store.GetStream());
                        this.hexBox.Focus();
                    }
                    SelectedBinNode = m_rootNode;
                }
            }
        }

        /// <summary>
        /// Clears all data.
        /// </summary>
        public void Clear()
        {
            // Detaches views and selection before disposing the store, so that no control still
            // reads from a disposed stream.
            treeBDOM.Nodes.Clear();
            this.hexBox.ByteProvider = null;
            m_rootNode = null;
            SelectedBinNode = null;

            if (m_store != null)
            {
                m_store.Dispose();
                m_store = null;
            }
            nativeView.Items.Clear();
            m_nativeViewExpanded = false;
            BinLookup.Clear();
            DependedTreeNodes.Clear();
        }

        /// <summary>
        /// Builds the TreeNode for a_node and, recursively, for all its children, recording each
        /// pair in BinLookup. The icon depends only on schema type information: a valid pointer
        /// wins over an alternate view, which wins over the type-based icon. Nodes without a schema
        /// type keep icon 0.
        /// </summary>
        private TreeNode AddOneLevel(BinNode a_node)
        {
            String str = a_node.Description;
            int nIconId = 0;
            if ((a_node.SchemaInfo != null) && (a_node.SchemaInfo.SchemaType != null))
            {
                // Order matters: a pointer value that also has an alternate view still shows the
                // pointer icon.
                if (IsValidPointer(a_node))
                    nIconId = 44;   // Pointer
                else if (a_node.HasAlternateView)
                    nIconId = 43;   // Alt
                else
                    nIconId = CodeTypeToIconId(a_node.SchemaInfo.SchemaType.TypeCode, a_node.SchemaInfo.IsArray, a_node.SchemaInfo.SchemaType.BigEndian);
            }

            TreeNode tn = new TreeNode(str, nIconId, nIconId);
            if ((a_node.SchemaInfo != null) && (a_node.SchemaInfo.SchemaItem != null)
                && !String.IsNullOrEmpty(a_node.SchemaInfo.SchemaItem.HelpString))
            {
                tn.ToolTipText = a_node.SchemaInfo.SchemaItem.HelpString;
            }
            tn.Tag = a_node;

            // Nodes with null ChildNodes become leaves, and LookupBack treats leaves as the end of
            // its descent.
            if (a_node.ChildNodes != null)
            foreach (BinNode child in a_node.ChildNodes)
            {
                tn.Nodes.Add(this.AddOneLevel(child));
            }
            // Stored after the children, so lookups work for every level once the recursion
            // returns.
            BinLookup[a_node] = tn;
            return tn;
        }

        /// <summary>
        /// Picks an index into imageListBDOM, where each array variant sits right after its scalar
        /// icon. For example, a little-endian U16 gives 11 and, as an array, 12.
        /// </summary>
        private static int CodeTypeToIconId(BinTypeCode btcode, bool isArray, bool isBE)
        {
            int resId;
            // The big-endian table covers only the eight integer types; float, double, char, wchar
            // and struct fall back to 39, the structure icon, or 40 as arrays.
            if (isBE)
            {
                switch(btcode)
                {
                case BinTypeCode.ITEM_S8:     resId = 33; break;
                case BinTypeCode.ITEM_S16:    resId = 9; break;
                case BinTypeCode.ITEM_S32:    resId = 17; break;
                case BinTypeCode.ITEM_S64:    resId = 25; break;
                case BinTypeCode.ITEM_U8:     resId = 37; break;
                case BinTypeCode.ITEM_U16:    resId = 13; break;
                case BinTypeCode.ITEM_U32:    resId = 21; break;
                case BinTypeCode.ITEM_U64:    resId = 29; break;
                default:                    resId = 39; break;
                }
            }
            else
            {
                switch(btcode)
                {
                case BinTypeCode.ITEM_S8:       resId = 31; break;
                case BinTypeCode.ITEM_S16:      resId = 7; break;
                case BinTypeCode.ITEM_S32:      resId = 15; break;
                case BinTypeCode.ITEM_S64:      resId = 23; break;
                case BinTypeCode.ITEM_U8:       resId = 35; break;
                case BinTypeCode.ITEM_U16:      resId = 11; break;
                case BinTypeCode.ITEM_U32:      resId = 19; break;
                case BinTypeCode.ITEM_U64:      resId = 27; break;
                case BinTypeCode.ITEM_FLOAT:    resId = 5; break;
                case BinTypeCode.ITEM_DOUBLE:   resId = 3; break;
                case BinTypeCode.ITEM_CHAR:     resId = 1; break;
                case BinTypeCode.ITEM_WCHAR:    resId = 41; break;
                case BinTypeCode.ITEM_STRUCT:   resId = 39; break;
                default:                    resId = 39; break;
                }
            }
            // Relies on the image list pairing every scalar icon with its array icon at the next
            // index.
            if (isArray)
                resId++;

            return resId;
        }

        /// <summary>
        /// Updates native view, hex viewer and native viewer.
        /// </summary>
        private void TreeBDOM_AfterSelect(object sender, TreeViewEventArgs e)
        {
            BinNode node = (BinNode)e.Node.Tag;

            // If hex viewer does not initiate selection change.
            if (!m_hexSelectMode)
            {
                // Marks the hex selection as tree-driven so the SelectionStartChanged handler
                // (LookupBack) returns early instead of re-selecting a leaf under the cursor.
                m_treeSelectMode = true;
                this.hexBox.Select(m_rootNode.GetVirtualPosition(node), node.Size);
                m_treeSelectMode = false;
            }
            SelectedBinNode = node;
            // A newly selected node always starts with the short native list; the user can expand
            // it again from the list itself.
            m_nativeViewExpanded = false;
            ReloadNativeView();
            UpdateDependencies();
            SelectedNodeChanged?.Invoke(this, SelectedBinNode);
        }

        private void ReloadNativeView()
        {
            nativeView.Items.Clear();
            nativeView.Items.AddRange(ViewerUtil.GetNativeView(SelectedBinNode, m_nativeViewExpanded).ToArray());
        }

        /// <summary>
        /// Updates node tree and native viewer.
        /// </summary>
        public void LookupBack()
        {
            // Set while the tree pushes a selection into the hex box, so the cursor move it causes
            // does not feed back into the tree.
            if (m_treeSelectMode)
                return;

            // Convert selection offset to absolute position.
            long hexPos = this.hexBox.SelectionStart + m_rootNode.Position;
            // The root's Position is added to the hex cursor before this call, since BinNode
            // positions are absolute. For example, root at 0x100 with the cursor at 0x10 searches
            // for 0x110.
            if (treeBDOM.Nodes.Count > 0)
                LookupBack1level(treeBDOM.Nodes, hexPos);
        }

        /// <param name="treeNodes">Collection of nodes to search.</param>
        /// <param name="hexbox_pos">Absolute cursor position.</param>
        private void LookupBack1level(TreeNodeCollection treeNodes, long hexbox_pos)
        {
            // Walks siblings in order and descends into the first one whose range contains the
            // position; if none contains it, nothing is selected.
            foreach (TreeNode tn in treeNodes)
            {
                BinNode bn = (BinNode)tn.Tag;
                // This is always absolute position.
                long nNodeStart = bn.Position;
                long nNodeSize = bn.Size;
                
                // Half-open range: a node at 0x108 of size 0x10 contains 0x108 up to 0x117 but not
                // 0x118, so adjacent nodes never both match.
                if (nNodeStart <= hexbox_pos && hexbox_pos < nNodeStart + nNodeSize)
                {
                    // A leaf is the most specific node for the position; selecting it in the tree
                    // also raises AfterSelect, which updates the native list and dependencies.
                    if (tn.Nodes.Count <= 0)
                    {
                        tn.Expand();
                        treeBDOM.SelectedNode = tn;
                        treeBDOM.Select();
                        if (!m_hexSelectMode)
                        {
                            // Turns the absolute node start back into a hex offset so the whole
                            // leaf is highlighted. This is skipped when the caller has set its own
                            // hex selection, such as a single byte or a find match.
                            this.hexBox.Select(nNodeStart - m_rootNode.Position, nNodeSize);
                        }
                    }
                    else
                    {
                        tn.Expand();
                        LookupBack1level(tn.Nodes, hexbox_pos);
                    }
                    return;
                }
            } // end foreach (TreeNode tn in treeNodes)
        }

        /// <summary>
        /// Gets or sets address of current position in hex view.
        /// </summary>
        /// <value>Integer lower than file size.</value>
        public long Address
        {
            get { return hexBox.SelectionStart; }
            set
            {
                if (RootNode != null)
                {
                    // Hex-select mode keeps the one-byte selection at the requested offset instead
                    // of widening it to the containing node; the value is a hex offset relative to
                    // the root.
                    m_hexSelectMode = true;
                    hexBox.Select(value, 1);
                    LookupBack();
                    m_hexSelectMode = false;
                }
            }
        }

        /// <summary>
        /// Expands root node and optionally second level.
        /// </summary>
        /// <param name="secondLevelToo">Expand one more level</param>
        public void ExpandRoot(bool secondLevelToo)
        {
            // An empty tree means no root is set, so there is nothing to select or expand.
            if (treeBDOM.Nodes == null || treeBDOM.Nodes.Count == 0)
                return;

            TreeNode tn = treeBDOM.Nodes[0];

            // Set directly because assigning SelectedNode raises AfterSelect only when the
            // selection actually changes.
            SelectedBinNode = RootNode;
            treeBDOM.SelectedNode = tn;

            if (tn != null)
            {
                tn.Expand();
                if (secondLevelToo && tn.Nodes != null)
                {
                    foreach (TreeNode ch in tn.Nodes)
                        ch.Expand();
                }
            }
        }

        public BinNode SelectedBinNode
        {
            get;
            private set;
        }

        /// <summary>
        /// Invokes find dialog, then finds first matching pattern.
        /// </summary>
        public void Find()
        {
            using (FindForm dlg = new FindForm())
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                    Find(dlg.Bytes);
            }
        }


        /// <summary>
        /// Starts a new search from offset 0 with a_bytes and returns whether a match was found;
        /// FindNext continues from there.
        /// </summary>
        public bool Find(byte[] a_bytes)
        {
            m_findIndex = 0;
            m_findBytes = a_bytes;
            return FindNext();
        }

        public bool FindNext()
        {
            if (RootNode == null || m_findBytes == null || m_findBytes.Length == 0)
                return false;

            // Keeps the match selection that hexBox.Find makes, while the cursor move still lets
            // LookupBack select the containing tree node.
            m_hexSelectMode = true;
            FindOptions opts = new FindOptions();
            opts.Hex = m_findBytes;
            opts.Type = FindType.Hex;
            opts.IsValid = true;

            // Places the cursor at m_findIndex with an empty selection so Find searches from
            // there.
            this.hexBox.SelectionStart = m_findIndex;
            this.hexBox.SelectionLength = 0;
            long n = this.hexBox.Find(opts);

            if (n == -1)
            {
                // If no match found its possible that the starting point was inside the target string.
                if (MessageBox.Show("Cannot find any more matches. Would you like to restart from the beginning of the file?", "Find", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                {
                    m_hexSelectMode = false;
                    return false;
                }
                m_findIndex = 0;
                this.hexBox.SelectionStart = m_findIndex;
                this.hexBox.SelectionLength = 0;
                n = this.hexBox.Find(opts);
                if (n == -1)
                {
                    m_hexSelectMode = false;
                    return false;
                }
            }
            // The next search starts one byte past the start of this match, so overlapping matches
            // are found: searching AA in AAA hits offsets 0 and then 1.
            m_findIndex = n + 1;
            m_hexSelectMode = false;
            return true;
        }


        public bool HasAlternativeView
        {
            get { return this.SelectedBinNode != null && this.SelectedBinNode.HasAlternateView; }
        }

        /// <summary>
        /// If HasAlternativeView returns true, then invokes AlternativeViewForm.
        /// </summary>
        /// <param name="ComplainIfNone">If true, shows error message box when there is no alt.view.</param>
        public void ShowAlternativeView(bool ComplainIfNone)
        {
            // Checked in order: no selection, alternate view, pointer, then the optional
            // complaint.
            BinNode bn = SelectedBinNode;
            if (bn == null)
                MessageBox.Show("No node selected. Please select a node with alternative view");
            else if (bn.HasAlternateView)
            {
                BinNode alt;
                try
                {
                    // Errors raised while building the view go through ErrorHandler to BinError; a
                    // thrown BinException is reported and stops the dialog from opening.
                    alt = bn.GetAlternateView("", this.ErrorHandler);
                }
                catch (BinException ex)
                {
                    ReportError(ex.Message);
                    return;
                }
                using (AlternativeViewForm dlg = new AlternativeViewForm())
                {
                    dlg.RootNode = alt;
                    // Errors from the nested viewer are re-raised on this control's BinError,
                    // keeping their original sender.
                    dlg.Viewer.BinError += new BinEventHandler(Viewer_BinError);
                    dlg.ShowDialog();
                }
            }
            else if (IsCurrentNodeValidPointer)
                JumpToPointer();
            else if (ComplainIfNone)
                MessageBox.Show("Selected node does not have an alternative view", "Data Viewer");
        }

        // Redirect inner viewer errors to outer container control.
        private void Viewer_BinError(object sender, BinEventArgs e)
        {
            BinError?.Invoke(sender, e);
        }

        /// <summary>
        /// Passed to GetAlternateView so its errors reach this control's listeners unchanged.
        /// </summary>
        private void ErrorHandler(Object sender, BinEventArgs e)
        {
            BinError?.Invoke(sender, e);
        }

        private void TreeBDOM_DoubleClick(object sender, EventArgs e)
        {
            // False keeps a double-click on a plain node silent, while pointer nodes still jump.
            ShowAlternativeView(false);
        }

        /// <summary>
        /// Displays Go To Address dialog and navigates active cursor.
        /// </summary>
        public void GoToAddress()
        {
            using (GoToForm form = new GoToForm())
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Goes through Address, so the cursor moves to one byte and the tree follows
                    // it.
                    this.Address = form.Offset;
                }
            }
        }

        /// <summary>
        /// Shows binary path dialog twice - first time for location selection, second time for path.
        /// </summary>
        public void FindBinPath()
        {
            if (RootNode != null)
            {
                using (BinPathForm bp = new BinPathForm() { NodeRoot = this.RootNode, NodeCurrent = this.SelectedBinNode })
                    bp.ShowDialog();
            }
        }

        /// <summary>
        /// Saves selected node (structure or item) to file.
        /// Displays file selection dialog.
        /// </summary>
        /// <returns>True if succeeded, false on error or cancel.</returns>
        public bool SaveSelectedNodeToFile()
        {
            if (SelectedBinNode == null)
            {
                ReportError("Cannot save node. Node is not selected.");
                return false;
            }

            // A null SelectedBinNode is reported through BinError before any save dialog is shown.
            return ViewerUtil.SaveNodeToFile(SelectedBinNode, BinError);
        }

        /// <summary>
        /// Saves selected bytes (sequence) to a file.
        /// Displays file selection dialog.
        /// </summary>
        /// <returns>True if succeeded, false on error or cancel.</returns>
        public bool SaveSelectedBytesToFile()
        {
            // An empty hex selection is refused because there are no bytes to write.
            if (hexBox.SelectionLength == 0)
            {
                ReportError("Cannot save data. Nothing is selected.");
                return false;
            }

            // SelectionStart is a hex offset relative to the root, not an absolute node position.
            return ViewerUtil.SaveDataToFile(RootNode, m_store, hexBox.SelectionStart, hexBox.SelectionLength, BinError);
        }

        private void ReportError(string msg)
        {
            // Errors are wrapped as a BinException linked to the current selection, which may be
            // null when nothing is selected.
            BinError?.Invoke(this, new BinEventArgs(new BinException(SelectedBinNode, msg), DOMUt.SeverityType.Error));
        }

        private void ReportWarning(string msg)
        {
            BinError?.Invoke(this, new BinEventArgs(new BinException(SelectedBinNode, msg), DOMUt.SeverityType.Warning));
        }

        public event SelectedNodeChangedEventHandler SelectedNodeChanged;

        public event BinEventHandler BinError;

        private void NativeView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Items act on the hex selection only while the list is in its short form.
            if (m_nativeViewExpanded == false)
            {
                if (nativeView.SelectedItem != null)
                {
                    string str = nativeView.SelectedItem.ToString();
                    // A "Click here" item switches the list to its expanded form and reloads it
                    // for the same node.
                    if (str.Length > 10 && str.Substring(0, 10) == "Click here")
                    {
                        m_nativeViewExpanded = true;
                        ReloadNativeView();
                    }
                }
                // For a node with elements, the list index picks one element and selects its
                // bytes.
                if (SelectedBinNode != null && SelectedBinNode.Count > 0 && nativeView.SelectedIndex != -1)
                {
                    m_hexSelectMode = true;
                    long nOfs = m_rootNode.GetVirtualPosition(SelectedBinNode);
                    // Element size is the node size divided evenly by the count. For example, a
                    // node of 16 bytes with 4 elements gives 4, so index 2 selects 4 bytes
                    // starting at the node's offset plus 8.
                    long nSize = SelectedBinNode.Size / SelectedBinNode.Count;
                    nOfs += nativeView.SelectedIndex * nSize;
                    hexBox.Select(nOfs, nSize);
                    m_hexSelectMode = false;
                }
            }
        }

        private void SaveSelectionToFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveSelectedBytesToFile();
        }

        /// <summary>
        /// Highlight in the tree the nodes currently referenced in the selection.
        /// </summary>
        public void UpdateDependencies()
        {
            // Previous highlights are reset first, so only the current node's dependencies stay
            // coloured.
            foreach (TreeNode tn in DependedTreeNodes)
                tn.BackColor = System.Drawing.Color.White;
            DependedTreeNodes.Clear();

            // Skipped when the DetectDependencies setting is off.
            if (Settings.Default.DetectDependencies && SelectedBinNode.Dependencies != null)
            {
                foreach (BinNode bn in SelectedBinNode.Dependencies)
                {
                    // A dependency with no tree node is written to the error log as a warning
                    // instead of being highlighted.
                    if (BinLookup.ContainsKey(bn))
                    {
                        TreeNode tn = BinLookup[bn];
                        tn.BackColor = System.Drawing.Color.LightSkyBlue;
                        DependedTreeNodes.Add(tn);
                    }
                    else
                        ViewerUtil.ErrorLog.Add(Severity.Warning,
                            "Dependency node " + bn + " not found in a tree for node " + SelectedBinNode);
                }
            }
        }

        public void JumpToPointer()
        {
            if (SelectedBinNode != null)
            {
                BinValue bv = SelectedBinNode as BinValue;
                if (bv != null)
                {
                    // Minus one means the value holds no usable pointer, and the jump is skipped.
                    long pointerLocation = bv.GetPointerLocation();
                    if (pointerLocation != -1 && RootNode != null)
                    {
                        // The pointer location is used as a hex offset; LookupBack then selects
                        // the containing leaf and widens the hex selection to it.
                        hexBox.Select(pointerLocation, 1);
                        LookupBack();
                    }
                }
            }
        }

        public bool IsCurrentNodeValidPointer
        {
            get { return IsValidPointer(SelectedBinNode); }
        }

        /// <summary>
        /// True only for a BinValue whose GetPointerLocation is not -1; null and other node types
        /// give false.
        /// </summary>
        public static bool IsValidPointer(BinNode a_node)
        {
            if (a_node != null)
            {
                BinValue bv = a_node as BinValue;
                if (bv != null && bv.GetPointerLocation() != -1)
                    return true;
            }
            return false;
        }
    }
}
