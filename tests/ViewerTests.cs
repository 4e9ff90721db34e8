/*
 * Drives DataViewer's main window and viewer control in-process through Windows Forms. UI reaches
 * private controls by reflection on field names, opens the main form with argument paths, and
 * answers modal dialogs from Application.Idle while the code under test blocks in them. UiTest
 * snapshots per-user settings and file-dialog profile files before each test and restores them on
 * Dispose, so settings a test changes don't leak into the next one. The test classes open the
 * sample records, a generated schema of many node kinds, or short data. They check the hex pane,
 * tree, native list, dependency highlighting, saving, Go To, BinPath queries and the information
 * log.
 */
using System.Configuration;
using System.Drawing;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;
using Be.Windows.Forms;
using Gartalia.BinaryDOM;
using Gartalia.DataViewer;
using Xunit;

namespace BinaryDOM.Tests;

/// <summary>Reaches DataViewer's windows: private parts by reflection, modal dialogs answered from Application.Idle.</summary>
static class UI
{
    // CodeBase, not Location: the runner shadow-copies the assemblies, without the Samples folder.
    public static string Sample(string name) => Path.Combine(Path.GetDirectoryName(new Uri(typeof(ViewerControl).Assembly.CodeBase).LocalPath), "Samples", name);
    /// <summary>
    /// Schema path then data path, the argument order the tests pass to Open.
    /// </summary>
    public static string[] Records => [Sample("Records.bdi"), Sample("sample.rec")];
    /// <summary>
    /// Read once at type initialisation; tests compare pane contents and saved files against it.
    /// </summary>
    public static readonly byte[] RecordBytes = File.ReadAllBytes(Sample("sample.rec"));

    // Every kind of tree node: pointer, alternate views (one whose plugin cannot load), big-endian, float, array, directory block.
    // Unique names: an open document keeps its file open.
    static int n;
    /// <summary>
    /// Each read writes a new numbered file, and the counter is shared with KindsData, so the
    /// schema and the data of one Open get different names.
    /// </summary>
    public static string Kinds => TF.File("kinds" + ++n + ".bdi", TF.Head + @"namespace Bad { type DotNet; location ""missing.dll""; }
struct Blk { uint8 a; uint8 b; }
directory Dir { type Blk; }
struct Pair { uint8 a; uint8 b; }
view V { source Pair; type uint16be; }
view X { source Pair; type uint8[*]; ContentEncoding ""Bad::Rev""; }
[extension=""dv""]
document DV { [pointer=Dir, helpstring=""block offset""] uint32 ptr; [alterview=V] Pair p; [alterview=X] Pair r; uint16be w; float f; int8[3] arr; [dataheap] uint8[*] heap; }
");
    public static string KindsData => TF.File("kinds" + ++n + ".dv", [17, 0, 0, 0, 1, 2, 3, 4, 0x12, 0x34, 0, 0, 0x80, 0x3f, 1, 2, 3, 7, 8, 5]);

    /// <summary>
    /// Reaches the viewer's Settings.Default by type name through reflection; tests index it by
    /// setting name to read and write single settings.
    /// </summary>
    public static ApplicationSettingsBase S => (ApplicationSettingsBase)typeof(ViewerControl).Assembly.GetType("Gartalia.DataViewer.Properties.Settings").GetProperty("Default").GetValue(null);

    public static T F<T>(object o, string name)
    {
        // Walks up the base types because GetField with these flags doesn't return private fields
        // declared on a base class; the most derived match wins.
        for (var t = o.GetType(); t != null; t = t.BaseType)
            if (t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) is { } f)
                return (T)f.GetValue(o);
        // Throws rather than returning a default, so a renamed field fails the test at once.
        throw new MissingFieldException(name);
    }

    /// <summary>
    /// Unlike F, there is no base-type walk, and an overloaded name makes GetMethod throw
    /// AmbiguousMatchException.
    /// </summary>
    public static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);

    /// <summary>Starts the main window as Main does.</summary>
    public static MainForm Open(params string[] args)
    {
        var m = new MainForm(args);
        m.Show();
        // DoEvents runs the pending load and layout messages before the test reads any control.
        Application.DoEvents();
        return m;
    }

    public static ViewerControl Viewer(Control c) => F<ViewerControl>(c, "viewerControl");
    public static TreeView Tree(ViewerControl v) => F<TreeView>(v, "treeBDOM");
    public static HexBox Hex(ViewerControl v) => F<HexBox>(v, "hexBox");
    public static ListBox List(ViewerControl v) => F<ListBox>(v, "nativeView");
    public static ToolStripMenuItem Menu(MainForm m, string name) => F<ToolStripMenuItem>(m, name + "ToolStripMenuItem");
    public static string Status(MainForm m) => F<ToolStripStatusLabel>(m, "statusLabel").Text;

    /// <summary>Tree node by child indexes under the root; no index gives the root.</summary>
    public static TreeNode Node(ViewerControl v, params int[] path) => path.Aggregate(Tree(v).Nodes[0], (n, i) => n.Nodes[i]);
    /// <summary>
    /// Assigning SelectedNode runs the viewer's selection handling, which the tests then observe in
    /// the hex selection and the native list.
    /// </summary>
    public static TreeNode Select(ViewerControl v, params int[] path) => Tree(v).SelectedNode = Node(v, path);
    /// <summary>
    /// The node's Tag holds its BinNode, and Position is that node's byte offset in the document.
    /// </summary>
    public static long SelectedPos(ViewerControl v) => ((BinNode)Tree(v).SelectedNode.Tag).Position;
    public static (long, long) Sel(ViewerControl v) => (Hex(v).SelectionStart, Hex(v).SelectionLength);
    /// <summary>
    /// Copies the provider's bytes one ReadByte call at a time; the int cast assumes the length
    /// fits in an int.
    /// </summary>
    public static byte[] Bytes(HexBox h) => Enumerable.Range(0, (int)h.ByteProvider.Length).Select(i => h.ByteProvider.ReadByte(i)).ToArray();
    public static string[] Items(ListBox l) => l.Items.Cast<object>().Select(o => o.ToString()).ToArray();
    /// <summary>
    /// Only Error entries whose message starts with the given text, in log order.
    /// </summary>
    public static string[] Errors(string start) => ViewerUtil.ErrorLog.Items.Where(i => i.Severity == Severity.Error && i.Message.StartsWith(start)).Select(i => i.Message).ToArray();

    /// <summary>Message box text, or the type name of a DataViewer window, or the title of any other window.</summary>
    public static string Text(Form f) => f.GetType().Name == "MessageBoxForm" ? F<string>(f, "msgbox_text") : f.GetType().Namespace == "Gartalia.DataViewer" ? f.GetType().Name : f.Text;
    /// <summary>
    /// Mnemonic ampersands are stripped, so '&amp;OK' matches 'OK'; First throws when no such
    /// button exists.
    /// </summary>
    public static void Press(Control root, string text) => All(root).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
    /// <summary>
    /// Depth first, with each control before its own descendants.
    /// </summary>
    static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => All(k).Prepend(k));

    /// <summary>
    /// Runs run; each modal window it opens, nested ones too, goes to the next answer. A window
    /// beyond the answers is closed and fails the test, as does an answer left unused. A timer
    /// keeps the modal loops waking, so a closed dialog ends; past ten seconds it closes them all.
    /// </summary>
    public static void Modal(Action run, params Action<Form>[] answers)
    {
        // Answers are consumed in the order the windows are picked up.
        var queue = new Queue<Action<Form>>(answers);
        // Forms already handed out, so a dialog that stays open while its answer runs, or a parent
        // under a nested dialog, isn't handled twice.
        var seen = new HashSet<Form>();
        var extra = new List<string>();
        Exception error = null;
        // ToList snapshots OpenForms, so closing forms while looping doesn't alter the collection
        // being enumerated.
        IEnumerable<Form> open() => Application.OpenForms.Cast<Form>().Where(x => x.Modal && x.Visible).ToList();
        EventHandler idle = (s, e) =>
        {
            // The most recently opened unseen modal wins, so a dialog opened from inside an answer
            // is picked up next.
            var f = open().LastOrDefault(x => !seen.Contains(x));
            if (f == null)
                return;
            seen.Add(f);
            // Out of answers: the window's text is noted for the final assert, and the window is
            // closed so run can return.
            if (queue.Count == 0) { extra.Add(Text(f)); f.Close(); return; }
            // Only the first exception is kept. The window is closed so run can return, and the
            // error is rethrown after cleanup.
            try { queue.Dequeue()(f); }
            catch (Exception ex) { error ??= ex; f.Close(); }
        };
        // One deadline for the whole of run, fixed before it starts.
        var deadline = DateTime.Now.AddSeconds(10);
        // A Windows Forms timer ticks on this UI thread, inside whichever modal loop is running.
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            if (DateTime.Now < deadline)
                return;
            // Past the deadline, the timeout is recorded only if no answer failed first. It names
            // the dialogs still open, and then all of them are closed.
            error ??= new TimeoutException("dialog left open: " + string.Join(", ", open().Select(Text)));
            foreach (var f in open())
                f.Close();
        };
        Application.Idle += idle;
        timer.Start();
        // The handlers are removed even if run throws, so later tests get no stray answers.
        try { run(); }
        finally { Application.Idle -= idle; timer.Stop(); }
        // Rethrown with its original stack trace, so an assert failing inside an answer reports
        // where it failed.
        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
        // Checked after any error, so a failed answer is reported first.
        Assert.Empty(extra);
        Assert.Empty(queue);
    }

    /// <summary>Answers a file dialog with path, noting the name it offered.</summary>
    public static Action<Form> FileAnswer(string path, List<string> offered = null) => f =>
    {
        // The dialog form keeps its file dialog in a field named owner, and that object holds the
        // file-name combo box.
        var name = F<ComboBox>(F<object>(f, "owner"), "fileNameComboBox");
        offered?.Add(name.Text);
        name.Text = path;
        // The accept button is chosen by the dialog title: Open for open dialogs, Save otherwise.
        Press(f, f.Text.StartsWith("Open") ? "Open" : "Save");
    };

    public static string NewPath(string name)
    {
        // Creating and then deleting the empty file yields a path in the test folder where no file
        // exists yet.
        var p = TF.File(name, []);
        File.Delete(p);
        return p;
    }
}

/// <summary>
/// Puts back, after each test, the settings file and the file dialogs' profile files as they were
/// (deleting those it created), reloads the settings and starts with an empty log, the file dialogs in the tests' folder.
/// </summary>
public abstract class UiTest : IDisposable
{
    static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    /// <summary>
    /// Mono's Windows Forms configuration class, or null where the type isn't found; every use goes
    /// through ?. so it is skipped then.
    /// </summary>
    static readonly Type MWFConfig = Type.GetType("System.Windows.Forms.MWFConfig, System.Windows.Forms");
    /// <summary>
    /// Roots searched for user.config files: local and roaming application data, plus the .mono
    /// folder.
    /// </summary>
    static readonly string[] Roots = [Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine(Home, ".mono")];
    /// <summary>
    /// Contents of each profile file at construction, keyed by path, written back on Dispose.
    /// </summary>
    readonly Dictionary<string, byte[]> files;
    /// <summary>
    /// Folders that existed at construction; Dispose removes only newer, empty ones.
    /// </summary>
    readonly HashSet<string> dirs;

    /// <summary>
    /// Every user.config under the roots, plus Mono's dialog config and the recently-used list,
    /// limited to files that exist.
    /// </summary>
    static IEnumerable<string> Files() => Dirs().SelectMany(d => Try(() => Directory.GetFiles(d, "user.config")))
        .Concat([Path.Combine(Home, ".mono", "mwf_config"), Path.Combine(Home, ".recently-used")]).Where(File.Exists).Distinct().ToList();
    static IEnumerable<string> Dirs() => Roots.SelectMany(Walk).ToList();
    // Other programs (a package restore, say) add and remove folders there meanwhile: one that goes is skipped.
    static IEnumerable<string> Walk(string dir) => Try(() => Directory.GetDirectories(dir)).SelectMany(Walk).Prepend(dir).Where(Directory.Exists);
    /// <summary>
    /// Only IOException is caught; a folder vanishing mid-listing raises
    /// DirectoryNotFoundException, which is an IOException.
    /// </summary>
    static string[] Try(Func<string[]> list)
    {
        try { return list(); }
        catch (IOException) { return []; }
    }

    protected UiTest()
    {
        // The snapshot is taken before the test body changes any setting.
        files = Files().ToDictionary(f => f, File.ReadAllBytes);
        dirs = [.. Dirs()];
        // The log is static and shared, so it is cleared to let Errors and the log asserts see
        // only this test's entries.
        ViewerUtil.ErrorLog.Clear();
        // Mono's file dialogs open in the folder they used last; in one with images, their thumbnail thread deadlocks with an answer given at once.
        MWFConfig?.GetMethod("SetValue").Invoke(null, ["FileDialog", "LastFolder", TF.Dir]);
    }

    public void Dispose()
    {
        // Files the test created are deleted first, and then the originals are written back byte
        // for byte.
        foreach (var f in Files().Where(f => !files.ContainsKey(f)))
            File.Delete(f);
        foreach (var kv in files)
            File.WriteAllBytes(kv.Key, kv.Value);
        // Longest paths go first so children go before their parents. Only empty folders are
        // removed, and an IOException while deleting is ignored.
        foreach (var d in Dirs().Where(d => !dirs.Contains(d)).OrderByDescending(d => d.Length))
            if (Directory.Exists(d) && Try(() => Directory.GetFileSystemEntries(d)).Length == 0)
                Try(() => { Directory.Delete(d); return []; });
        // Reload drops the test's in-memory setting changes and rereads the restored file.
        UI.S.Reload();
        // Mono's file dialogs keep their history in a config object written by its finalizer at exit.
        if (MWFConfig?.GetField("Instance", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public) is { } cfg)
            GC.SuppressFinalize(cfg.GetValue(null));
    }
}

/// <summary>Issue 8: the hex pane, its link with the tree, Find.</summary>
public class HexViewTests : UiTest
{
    [Fact]
    public void HexPane_HoldsDocumentBytes_TreeSelectionSelectsNodeBytes()
    {
        using var m = UI.Open(UI.Records);
        var v = UI.Viewer(m);
        // The hex pane shows the whole sample file, byte for byte.
        Assert.Equal(UI.RecordBytes, UI.Bytes(UI.Hex(v)));
        UI.Select(v, 2, 1); // second record's value
        // The value node starts at offset 20, and all four of its bytes are selected.
        Assert.Equal((20L, 4L), UI.Sel(v));
    }

    [Fact]
    public void ClickOnByte_SelectsItsNode()
    {
        using var m = UI.Open(UI.Records);
        var v = UI.Viewer(m);
        var hex = UI.Hex(v);
        // Character cell width and height in pixels, read from the HexBox's private fields to
        // place the click.
        int cw = UI.F<int>(hex, "m_cw"), ch = UI.F<int>(hex, "m_ch");
        // Byte 0x25 (line 2, column 5), the last byte of the third record's value (34..37); 16 bytes a line after the 10-cell offsets column.
        UI.Call(hex, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, cw / 2 + 10 * cw + 5 * 3 * cw + cw / 2, 2 * ch + ch / 2, 0));
        // Byte 37 lies inside the value at 34..37, so the whole four-byte node is selected, not
        // the single byte.
        Assert.Equal("value: int32 34", UI.Tree(v).SelectedNode.Text + " " + UI.SelectedPos(v));
        Assert.Equal((34L, 4L), UI.Sel(v));
    }

    [Fact]
    public void Find_HexBytesAndText_SelectNextMatch_FindNextTheOneAfter()
    {
        using var m = UI.Open(UI.Records);
        var v = UI.Viewer(m);
        // The answer types hex digits through key presses, the path a user's typing takes.
        UI.Modal(v.Find, f =>
        {
            UI.F<RadioButton>(f, "r_hex").Checked = true;
            UI.F<Button>(f, "b_find").PerformClick(); // nothing typed: the dialog stays
            Assert.Equal(DialogResult.None, f.DialogResult);
            // The four hex digits make two bytes, 0x61 then 0x00.
            foreach (var c in "6100")
                UI.Call(UI.F<HexBox>(f, "t_hex"), "OnKeyPress", new KeyPressEventArgs(c));
            UI.F<Button>(f, "b_find").PerformClick();
        });
        Assert.Equal((14L, 2L), UI.Sel(v)); // "a\0" ending "alpha"
        Assert.Equal(10, UI.SelectedPos(v)); // its label
        v.FindNext();
        Assert.Equal((27L, 2L), UI.Sel(v)); // ... ending "beta"
        UI.Modal(v.Find, f =>
        {
            UI.F<RadioButton>(f, "r_text").Checked = true;
            UI.F<TextBox>(f, "t_find_text").Text = "mm";
            UI.F<Button>(f, "b_find").PerformClick();
        });
        // Text mode searches the ASCII bytes of 'mm', and the first match is at 40.
        Assert.Equal((40L, 2L), UI.Sel(v));
    }

    [Fact]
    public void FindNext_PastLastMatch_AsksToRestart_OkFindsFromTop_CancelStops()
    {
        using var m = UI.Open(UI.Records);
        var v = UI.Viewer(m);
        // Bytes passed directly, with no dialog; 40 is the only 'mm', so the next search runs past
        // the last match.
        Assert.True(v.Find(Encoding.ASCII.GetBytes("mm")));
        string asked = null;
        // OK wraps to the document start and finds the same match again, so FindNext still returns
        // true.
        UI.Modal(() => Assert.True(v.FindNext()), f => { asked = UI.Text(f); UI.Press(f, "OK"); });
        Assert.StartsWith("Cannot find any more matches", asked);
        Assert.Equal((40L, 2L), UI.Sel(v));
        // Cancel stops without a match, and FindNext returns false.
        UI.Modal(() => Assert.False(v.FindNext()), f => UI.Press(f, "Cancel"));
    }
}

/// <summary>Issue 9: tree, native view, dependencies, saving, Go To, BinPath, Information Log.</summary>
public class ViewerJobTests : UiTest
{
    /// <summary>
    /// Text, icon index and tooltip when there is one, e.g. 'ptr: uint32=44 block offset'.
    /// </summary>
    static string Shown(TreeNode t) => $"{t.Text}={t.ImageIndex}{(t.ToolTipText == "" ? "" : " " + t.ToolTipText)}";

    [Fact]
    public void Tree_ShowsTypeIconsAndHelpStringTooltips()
    {
        using var m = UI.Open(UI.Kinds, UI.KindsData);
        var v = UI.Viewer(m);
        // The helpstring attribute shows as ptr's tooltip, and nodes without one have no tooltip
        // part.
        Assert.Equal("DV=39|ptr: uint32=44 block offset|p: Pair=43|a: uint8=35|w: uint16be=13|f: float=5|Blk=39",
            string.Join("|", new[] { UI.Node(v), UI.Node(v, 0), UI.Node(v, 1), UI.Node(v, 1, 0), UI.Node(v, 3), UI.Node(v, 4), UI.Node(v, 6) }.Select(Shown)));
    }

    // FAILS: the reader gives every array it reads SchemaInfo.IsArray false, so arrays show the scalar icon (int8 31).
    [Fact]
    public void Tree_ValueArray_ShowsArrayIcon()
    {
        using var m = UI.Open(UI.Kinds, UI.KindsData);
        Assert.Equal("arr: int8[3]=32", Shown(UI.Node(UI.Viewer(m), 5)));
    }

    [Fact]
    public void NativeView_ShowsValue_ArrayUpToMax_ClickHereShowsAll()
    {
        // UiTest's Dispose restores this setting after the test.
        UI.S["MaxViewableArraySize"] = 4L;
        using var m = UI.Open(UI.Records);
        var v = UI.Viewer(m);
        var list = UI.List(v);
        UI.Select(v, 0);
        // A scalar gives one item, its value.
        Assert.Equal(["3"], UI.Items(list));
        UI.Select(v, 1, 2); // "alpha\0\0\0"
        // Only MaxViewableArraySize elements are listed, then a row naming the full count.
        Assert.Equal(["[00000] 97", "[00001] 108", "[00002] 112", "[00003] 104", "Click here to view all 8 elements"], UI.Items(list));
        list.SelectedIndex = 2; // an element selects its byte
        // Element 2 of the label that starts at 10 is byte 12.
        Assert.Equal((12L, 1L), UI.Sel(v));
        list.SelectedIndex = 4;
        // Selecting the count row replaces the list with all 8 elements.
        Assert.Equal(8, list.Items.Count);
        Assert.Equal("[00004] 97", UI.Items(list)[4]);
    }

    [Fact]
    public void DetectDependencies_SelectingArrayHighlightsItsSize_OnlyWhileSelected_NotWhenOff()
    {
        UI.S["DetectDependencies"] = true;
        using (var m = UI.Open(UI.Records))
        {
            var v = UI.Viewer(m);
            UI.Select(v, 2); // a record of records[record_count]
            // Selecting a record highlights the count node that sizes its array, and selecting a
            // field inside the record clears the highlight.
            Assert.Equal(Color.LightSkyBlue, UI.Node(v, 0).BackColor);
            UI.Select(v, 2, 0);
            Assert.Equal(Color.White, UI.Node(v, 0).BackColor);
        }
        UI.S["DetectDependencies"] = false;
        using (var m = UI.Open(UI.Records))
        {
            var v = UI.Viewer(m);
            UI.Select(v, 2);
            // With the setting off, selecting the record gives no highlight.
            Assert.NotEqual(Color.LightSkyBlue, UI.Node(v, 0).BackColor);
        }
    }

    [Fact]
    public void SaveNodeAndSaveSelection_WriteBytes_AdvanceFragmentName()
    {
        // Offered names come from this counter: 41 for the first save, 42 for the second, and 43
        // is left stored.
        UI.S["SaveFileIdentity"] = 41L;
        using var m = UI.Open(UI.Records);
        var v = UI.Viewer(m);
        string node = UI.NewPath("node.bin"), sel = UI.NewPath("sel.bin");
        var offered = new List<string>();
        UI.Select(v, 2); // second record, 18..31
        // Save Node writes the selected node's bytes: 18..31 is 14 bytes.
        UI.Modal(UI.Menu(m, "saveNode").PerformClick, UI.FileAnswer(node, offered));
        UI.Select(v, 3, 2); // third record's label, 38..45
        // Save Selection writes the hex selection, which selecting the label set to its 8 bytes.
        UI.Modal(UI.Menu(m, "saveSelection").PerformClick, UI.FileAnswer(sel, offered));
        Assert.Equal(["fragment41.bin", "fragment42.bin"], offered);
        Assert.Equal(UI.RecordBytes.Skip(18).Take(14), File.ReadAllBytes(node));
        Assert.Equal(UI.RecordBytes.Skip(38).Take(8), File.ReadAllBytes(sel));
        Assert.Equal(43L, UI.S["SaveFileIdentity"]);
    }

    [Fact]
    public void SaveNodeAndSaveSelection_NothingSelected_ReportErrorWithoutDialog()
    {
        using var m = UI.Open();
        // No answers are given, so any dialog fails the test; both menu items must only log.
        UI.Modal(() => { UI.Menu(m, "saveNode").PerformClick(); UI.Menu(m, "saveSelection").PerformClick(); });
        Assert.Equal(["Cannot save node. Node is not selected.", "Cannot save data. Nothing is selected."], UI.Errors("Cannot save"));
        // The status bar shows the latest error.
        Assert.Equal("Cannot save data. Nothing is selected.", UI.Status(m));
    }

    static Action<Form> GoTo(string offset, bool hex) => f =>
    {
        UI.F<RadioButton>(f, hex ? "r_hex" : "r_decimal").Checked = true;
        UI.F<TextBox>(f, "t_offset").Text = offset;
        UI.F<Button>(f, "b_jump").PerformClick();
    };

    [Fact]
    public void GoTo_DecimalAndHexOffsets_MoveCursorAndTree()
    {
        using var m = UI.Open(UI.Records);
        var v = UI.Viewer(m);
        UI.Modal(v.GoToAddress, GoTo("20", false));
        // Decimal 20 lands on the second record's value, and the cursor selects one byte.
        Assert.Equal((20L, 1L, 20L), (v.Address, UI.Hex(v).SelectionLength, UI.SelectedPos(v))); // second record's value
        UI.Modal(v.GoToAddress, GoTo("22", true));
        // Hex 22 is offset 34, the third record's value.
        Assert.Equal((0x22L, 1L, 34L), (v.Address, UI.Hex(v).SelectionLength, UI.SelectedPos(v))); // third record's value
    }

    [Fact]
    public void GoTo_BadNumber_ShowsMessage_DialogStays_CursorKept()
    {
        using var m = UI.Open(UI.Records);
        var v = UI.Viewer(m);
        var before = UI.Sel(v);
        string msg = null;
        UI.Modal(v.GoToAddress, f =>
        {
            // The message box opens inside this click, so the second answer handles it before
            // PerformClick returns; then the Go To dialog must still be open with no result.
            GoTo("0x1A", true)(f);
            Assert.True(f.Visible && f.DialogResult == DialogResult.None);
            f.Close();
        }, f => { msg = UI.Text(f); UI.Press(f, "OK"); });
        Assert.StartsWith("Cannot convert entered string", msg);
        // The cursor and selection are unchanged.
        Assert.Equal(before, UI.Sel(v));
    }

    static void Query(Form f, string query, bool fromDocument)
    {
        // r_root runs the query from the document root, and r_current runs it from the selected
        // node.
        UI.F<RadioButton>(f, fromDocument ? "r_root" : "r_current").Checked = true;
        ((BinPathForm)f).Query = query;
        UI.F<Button>(f, "b_find").PerformClick();
    }

    /// <summary>
    /// The form's own viewer holds the found node: its position and its bytes as dashed hex, or
    /// 'none' when nothing is shown.
    /// </summary>
    static string Result(Form f) => UI.Viewer(f).RootNode is { } n ? n.Position + ":" + BitConverter.ToString(UI.Bytes(UI.Hex(UI.Viewer(f)))) : "none";

    [Fact]
    public void BinPath_FindsQueryNode_FromDocumentAndFromSelectedNode()
    {
        using var m = UI.Open(UI.Records);
        var v = UI.Viewer(m);
        UI.Select(v, 3); // third record
        var found = new List<string>();
        UI.Modal(UI.Menu(m, "filteredView").PerformClick, f =>
        {
            Query(f, "records[1].value", true);
            found.Add(Result(f));
            Query(f, "value", false);
            found.Add(Result(f));
            f.Close();
        });
        // records[1].value is found at 20, and value under the selected third record is found at
        // 34.
        Assert.Equal(["20:FB-FF-FF-FF", "34:00-10-00-00"], found);
    }

    [Fact]
    public void BinPath_MalformedQuery_ShowsAndLogsError_ClearsResult()
    {
        using var m = UI.Open(UI.Records);
        string msg = null, after = null;
        UI.Modal(UI.Viewer(m).FindBinPath, f =>
        {
            // A good query goes first, so the bad one that follows must clear the shown result.
            Query(f, "records[0]", true);
            Query(f, "records[", true);
            after = Result(f);
            f.Close();
        }, f => { msg = UI.Text(f); UI.Press(f, "OK"); });
        Assert.StartsWith("Error looking up 'records[' : ", msg);
        // The same text is logged as a Warning, not as an Error.
        Assert.Contains(ViewerUtil.ErrorLog.Items, i => i.Severity == Severity.Warning && i.Message == msg);
        Assert.Equal("none", after);
    }

    [Fact]
    public void InformationLog_ListsLoggedErrors_ClearEmptiesLog()
    {
        // A two-byte data file makes loading log entries; the test needs at least one whose
        // severity value is 0.
        using var m = UI.Open(UI.Sample("Records.bdi"), TF.File("short.rec", [1, 2]));
        var logged = ViewerUtil.ErrorLog.Items.Select(i => i.Message + "/" + (int)i.Severity).ToArray();
        Assert.Contains(logged, s => s.EndsWith("/0"));
        string[] shown = null, cleared = null;
        UI.Modal(UI.Menu(m, "informationLog").PerformClick, f =>
        {
            var lv = UI.F<ListView>(f, "listView");
            // Each row is read as its text and icon index, matching the log's message and severity
            // number.
            string[] Rows() => lv.Items.Cast<ListViewItem>().Select(i => i.Text + "/" + i.ImageIndex).ToArray();
            shown = Rows();
            UI.Press(f, "Clear Log");
            cleared = Rows();
            f.Close();
        });
        // The dialog lists every logged entry, in the same order.
        Assert.Equal(logged, shown);
        Assert.Empty(cleared);
        // Clear Log empties the shared log itself, not just the list.
        Assert.Empty(ViewerUtil.ErrorLog.Items);
    }
}
