using Gartalia.BinaryDOM;
using Xunit;

namespace BinaryDOM.Tests;

public class AlternateViewTests
{
    // V: bytes read as uint16be; R: reversed by the Rev plugin of this assembly; X: namespace with no loadable plugin.
    static BinStreamDocument Doc() => TF.Doc(TF.Head + TF.Plug + @"namespace Bad { type DotNet; location ""missing.dll""; }
struct Pair { uint8 a; uint8 b; }
view V { source Pair; type uint16be; }
view R { source Pair; type uint8[*]; ContentEncoding ""Plug::Rev""; }
view X { source Pair; type uint8[*]; ContentEncoding ""Bad::Rev""; }
[extension=""av""]
document AV { [alterview=V] Pair p; [alterview=R] Pair q; [alterview=X] Pair r; }
", [1, 2, 3, 4, 5, 6], "av");

    [Fact]
    public void AnnotatedNode_ViewReadsBytesAsViewType()
    {
        var doc = Doc();
        var p = doc.SelectSingleNode("p");
        Assert.True(p.HasAlternateView);
        Assert.False(doc.SelectSingleNode("p.a").HasAlternateView);
        Assert.Equal("258", TF.Str(p.GetAlternateView(null, null)));
    }

    [Fact]
    public void ConverterPlugin_ConvertsBytes() => Assert.Equal("4 3", TF.Str(Doc().SelectSingleNode("q").GetAlternateView(null, null)));

    [Fact]
    public void SetAlternateView_WritesBackThroughConvertBack()
    {
        var doc = Doc();
        doc.SelectSingleNode("q").SetAlternateView(BinDocument.CreateValueArray(TypeCode.Byte, 2, [8, 9]), null, null);
        var ms = new MemoryStream();
        doc.WriteTo(ms);
        Assert.Equal([1, 2, 9, 8, 5, 6], ms.ToArray());
    }

    [Fact]
    public void ViewWithoutLoadablePlugin_Throws() =>
        Assert.Equal("Cannot load encoding handler", Assert.Throws<BinException>(() => Doc().SelectSingleNode("r").GetAlternateView(null, null)).Message);
}
