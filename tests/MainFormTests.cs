using System.Windows.Forms;
using Gartalia.BinaryDOM;
using Gartalia.DataViewer;
using Gartalia.DOMUtils;
using Xunit;

namespace BinaryDOM.Tests;

/// <summary>Issue 10: the main window, opening files, its menu.</summary>
public class MainFormTests : UiTest
{
    [Fact]
    public void Main_WithShippedSchemaAndData_ShowsDocumentTree()
    {
        using var m = UI.Open(UI.Records);
        var root = UI.Node(UI.Viewer(m));
        Assert.Equal("Data Viewer - sample.rec|RecordFile|record_count: uint32,records: Record,records: Record,records: Record",
            $"{m.Text}|{root.Text}|{string.Join(",", root.Nodes.Cast<TreeNode>().Select(n => n.Text))}");
    }

    [Fact]
    public void OpenSchemaOrData_ThatFails_ReasonInErrorLog()
    {
        using var m = UI.Open(UI.Records);
        UI.Modal(UI.Menu(m, "openSchema").PerformClick, UI.FileAnswer(TF.File("broken.bdi", TF.Head + "struct A {\n uint8 x\n uint8 y;\n}\n")));
        Assert.EndsWith("not loaded: see View > Information Log", UI.Status(m));
        Assert.Contains(UI.Errors("broken.bdi line 4: "), e => e.Contains("Misplaced or incorrect 'uint8'"));
        UI.Modal(UI.Menu(m, "openData").PerformClick, UI.FileAnswer(TF.File("nofit.rec", [1, 2])));
        Assert.StartsWith("Cannot open ", UI.Status(m));
        Assert.Single(UI.Errors("Document: No schema found for this document"));
        Assert.Empty(UI.Tree(UI.Viewer(m)).Nodes);
    }

    [Fact]
    public void MenuItems_EachReachesItsJob()
    {
        using var m = UI.Open(UI.Kinds, UI.KindsData);
        var v = UI.Viewer(m);
        string Shown(string item)
        {
            string text = null;
            UI.Modal(UI.Menu(m, item).PerformClick, f => { text = UI.Text(f); f.Close(); });
            return text;
        }
        UI.Select(v, 1); // p: two bytes with an alternative view
        Assert.Equal(["Open Schema", "Open Data", "Save 2 selected bytes to file", "Save 2 selected bytes to file", "FindForm", "GoToForm", "BinPathForm", "AlternativeViewForm", "ErrorLogForm", "RegForm"],
            new[] { "openSchema", "openData", "saveNode", "saveSelection", "find", "goTo", "filteredView", "alternativeView", "informationLog", "register" }.Select(Shown));

        UI.Modal(UI.Menu(m, "find").PerformClick, f =>
        {
            UI.F<RadioButton>(f, "r_text").Checked = true;
            UI.F<TextBox>(f, "t_find_text").Text = "4"; // 0x34, at 9 only
            UI.F<Button>(f, "b_find").PerformClick();
        });
        Assert.Equal((9L, 1L), UI.Sel(v));
        Assert.StartsWith("Cannot find any more matches", Shown("findNext"));

        UI.Tree(v).CollapseAll();
        UI.Menu(m, "expandAll").PerformClick();
        Assert.True(UI.Node(v, 1).IsExpanded);

        UI.Select(v, 0); // ptr = 17, the directory block
        UI.Menu(m, "jumpToPointer").PerformClick();
        Assert.Equal(17, UI.SelectedPos(v));

        UI.Menu(m, "exit").PerformClick();
        Assert.True(m.IsDisposed || !m.Visible);
    }
}

/// <summary>Issue 6: the alternative view window.</summary>
public class AlternativeViewWindowTests : UiTest
{
    [Fact]
    public void DoubleClick_NodeWithAlternateView_OpensWindowWithTreeAndHex_OtherNodeOpensNothing()
    {
        using var m = UI.Open(UI.Kinds, UI.KindsData);
        var v = UI.Viewer(m);
        var tree = UI.Tree(v);
        string shown = null;
        UI.Select(v, 1); // [alterview=V] Pair p = 1, 2
        UI.Modal(() => UI.Call(tree, "OnDoubleClick", EventArgs.Empty), f =>
        {
            var av = ((AlternativeViewForm)f).Viewer;
            shown = $"{UI.Node(av).Text}|{BitConverter.ToString(UI.Bytes(UI.Hex(av)))}|{string.Join(",", UI.Items(UI.List(av)))}";
            f.Close();
        });
        Assert.Equal("uint16be|01-02|258", shown);
        UI.Select(v, 3); // w: no alternative view, and a double-click says nothing
        UI.Modal(() => UI.Call(tree, "OnDoubleClick", EventArgs.Empty));
    }

    // FAILS: the BinException "Cannot load encoding handler" escapes ShowAlternativeView (no catch), so the double-click handler throws instead of reporting through BinError.
    [Fact]
    public void DoubleClick_AlternateViewThatCannotBeBuilt_ReportsErrorInsteadOfThrowing()
    {
        using var m = UI.Open(UI.Kinds, UI.KindsData);
        var v = UI.Viewer(m);
        UI.Select(v, 2); // [alterview=X] Pair r: its converter plugin cannot load
        Exception thrown = null;
        UI.Modal(() => thrown = Record.Exception(() => UI.Call(UI.Tree(v), "OnDoubleClick", EventArgs.Empty)));
        Assert.Null(thrown?.InnerException ?? thrown);
        Assert.Contains(ViewerUtil.ErrorLog.Items, i => i.Message.Contains("Cannot load encoding handler"));
    }
}

/// <summary>Issue 7: licence text and the Register window. Each test puts back the ID file it found and resets the cached status; nothing is ever registered.</summary>
public class RegisterWindowTests : UiTest
{
    static readonly string Key = LicenceTests.Key;
    static void WithIdFile(Action setup, Action check) => LicenceTests.WithIdFile(setup, check);

    [Fact]
    public void Trial_Unregistered_RegisterShowsStatus_RefusesWrongCode() => WithIdFile(() => File.Delete(Key), () =>
    {
        Assert.Equal("Unregistered", ViewerUtil.LicenseInfo);
        using var m = UI.Open();
        string status = null, msg = null;
        UI.Modal(UI.Menu(m, "register").PerformClick, f =>
        {
            var rc = UI.F<RegControl>(f, "regControl1");
            status = UI.F<Label>(rc, "l_current_reg").Text;
            UI.F<TextBox>(rc, "t_licensed_to").Text = "Tester";
            UI.F<TextBox>(rc, "t_reg_code").Text = "00112233445566778899AABBCCDDEEFF";
            UI.Press(rc, "OK");
            Assert.True(f.Visible && !rc.Updated); // stays open for a retry
            UI.Press(rc, "Cancel");
        }, f => { msg = UI.Text(f); UI.Press(f, "OK"); });
        Assert.Equal("Unregistered", status);
        Assert.StartsWith("Registration failed", msg);
        Assert.Equal(LicenseStatus.Unregistered, Licenser.Status);
        Assert.Equal("Unregistered", UI.F<ToolStripStatusLabel>(m, "licenseLabel").Text);
    });

    [Fact]
    public void DamagedIdFile_LicenseInfoSaysError_MainWindowSaysWhyAndCannotOpen() => WithIdFile(() => File.WriteAllText(Key, "damaged!"), () =>
    {
        Assert.Equal("Registration error. Please re-register", ViewerUtil.LicenseInfo);
        using var m = UI.Open(UI.Records);
        var label = UI.F<ToolStripStatusLabel>(m, "licenseLabel").Text;
        Assert.True(label.StartsWith("Cannot open files (") && label.EndsWith("). Use Help > Register."), label);
        Assert.False(UI.Menu(m, "openData").Enabled || UI.Menu(m, "openSchema").Enabled);
        Assert.Empty(UI.Tree(UI.Viewer(m)).Nodes);
    });
}
