using Gartalia.BinaryDOM;
using Gartalia.DOMUtils;
using Xunit;

namespace BinaryDOM.Tests;

public class DocumentTests
{
    static readonly string Big = TF.Head + "[mime_type=\"application/x-big\"]\ndocument Big { uint8[100] x; }\n";

    [Fact]
    public void LoadDocument_ByExtension_ReadsTree()
    {
        var doc = TF.Doc();
        Assert.Equal(["3", "4660", "10,20,30", "B", "", "9 8"], new[] { "n", "be", "recs.val", "type(alt)", "opt", "rest" }.Select(q => TF.Q(doc, q)));
    }

    [Fact]
    public void LoadDocument_WithoutExtension_TriesEveryDocument()
    {
        var set = TF.Set(Big, TF.Main);
        var file = TF.File("any.bin", TF.Data);
        Assert.Null(set.LoadDocument(file, true, false));
        Assert.Equal("Test", set.LoadDocument(file, false, false).Description);
    }

    [Fact]
    public void LoadDocumentAs_PicksByMime() =>
        Assert.Equal("Test", TF.Set(Big, TF.Main).LoadDocumentAs(TF.File("mime.bin", TF.Data), "application/x-test", false).Description);

    [Fact]
    public void LoadDocument_NoFit_NullAndNoSchemaFound()
    {
        var set = TF.Set(TF.Main);
        Assert.Null(set.LoadDocument(TF.File("short.tst", [1, 2]), true, false));
        Assert.Contains("No schema found", set.DocumentErrors.Last().Single().Exception.Message);
    }

    [Fact]
    public void Pointer_WithDirectory_Resolves()
    {
        var doc = TF.Doc(TF.Head + "struct Blk { uint8 a; uint8 b; }\ndirectory Dir { type Blk; }\n[extension=\"ptr\"]\ndocument P { [pointer=Dir] uint32 ptr; [dataheap] uint8[*] heap; }\n", [6, 0, 0, 0, 1, 2, 7, 8, 3], "ptr");
        var a = doc.FindNodeByPosition(6);
        Assert.Equal("6 Blk 7", $"{((BinValue)doc[0]).GetPointerLocation()} {a.ParentNode.Description} {TF.Str(a)}");
    }

    [Fact]
    public void DetectDependencies_ArrayNamesItsCount()
    {
        var set = TF.Set(TF.Head + "struct R { uint8 t; AcceptRule t == 1; }\n[extension=\"dep\"]\ndocument D { uint8 n; uint16[n * 2] arr; R[n] rs; }\n");
        var doc = set.LoadDocument(TF.File("a.dep", [1, 5, 0, 6, 0, 1]), true, true);
        Assert.Equal("n: uint8", string.Join(",", doc[1].Dependencies?.Select(d => d.Description) ?? []));
        // A struct element keeps what its own accept rule read beside its size.
        Assert.Equal("t: uint8,n: uint8", string.Join(",", doc[2].Dependencies?.Select(d => d.Description) ?? []));
    }

    static readonly string Two = TF.Head + "[extension=\"two\"]\ndocument First { uint8 a; uint8 b; uint8[100] big; }\n[extension=\"two\"]\ndocument Second { uint8 x; uint8 y; uint8 z; }\n";

    [Fact]
    public void Reader_FailedAttempt_LeavesNoNodesOrErrors()
    {
        var schema = TF.Set(Two)[0];
        Assert.Equal("x: uint8,y: uint8,z: uint8", string.Join(",", TF.Doc(Two, [1, 2, 3], "two").ChildNodes.Select(n => n.Description)));
        var doc = new BinDocument { Schema = schema };
        doc.ReadFrom(new MemoryStream([1, 2, 3]), null);
        Assert.Equal(3, doc.Count);
        // A reader whose parse threw starts the next parse clean.
        var reader = new BinReader();
        Assert.Throws<BinException>(() => reader.Parse(new BinDocument { Schema = schema }, new MemoryStream([1]), null));
        Assert.True(reader.ParseStructure(TF.Doc().CreateStructure("Rec"), new MemoryStream([1, 10, 0]), null));
    }

    [Fact]
    public void Clone_KeepsSchemaAndDependencyDetection()
    {
        var doc = TF.Doc();
        doc.DetectDependencies = true;
        var clone = (BinDocument)doc.Clone();
        Assert.True(clone.DetectDependencies);
        Assert.Equal("Rec", clone.CreateStructure("Rec").Description);
    }

    static BinValue V(TypeCode t, long v, bool be = false)
    {
        var x = BinDocument.CreateValue(t, v);
        x.BigEndian = be;
        return x;
    }

    static (BinDocument, List<string>) Validated(bool bigEndian)
    {
        var doc = new BinDocument();
        BinStruct Rec(int k, int v) => BinDocument.CreateStructure([V(TypeCode.Byte, k), V(TypeCode.UInt16, v)]);
        foreach (var n in new BinNode[] { V(TypeCode.UInt32, 3), V(TypeCode.UInt16, 0x1234, bigEndian), Rec(1, 10), Rec(2, 20), Rec(1, 30),
            BinDocument.CreateStructure([V(TypeCode.Byte, 2), V(TypeCode.UInt32, 256, true)]), BinDocument.CreateValueArray(TypeCode.Byte, 2, [9, 8]) })
            doc.AppendChild(n);
        var errors = new List<string>();
        doc.Validate(TF.Set(TF.Main)[0], (s, e) => errors.Add(e.Exception.Message));
        return (doc, errors);
    }

    [Fact]
    public void Validate_BuiltDom_MatchesSchema()
    {
        var (doc, errors) = Validated(true);
        Assert.Empty(errors);
        Assert.Equal("20", TF.Q(doc, "recs[1].val"));
        var ms = new MemoryStream();
        doc.WriteTo(ms);
        Assert.Equal(TF.Data, ms.ToArray());
    }

    static List<string> Errors(BinSchema schema, BinDocument doc)
    {
        var errors = new List<string>();
        new BinValidator(schema).Validate(doc, (s, e) => { if (e.Severity == SeverityType.Error) errors.Add(e.Exception.Message); });
        return errors;
    }

    [Fact]
    public void Validate_SecondDescription_EmptyAndLeftoverNodes()
    {
        var schema = TF.Set(Two)[0];
        BinDocument Bytes(params byte[] b)
        {
            var doc = new BinDocument();
            foreach (var x in b)
                doc.AppendChild(V(TypeCode.Byte, x));
            return doc;
        }
        Assert.Empty(Errors(schema, Bytes(7, 8, 9)));
        Assert.Contains("Structure has more nodes than its description", Errors(schema, Bytes(7, 8, 9, 10)));
        Assert.Contains("Structure is empty", Errors(schema, Bytes()));
    }

    [Fact]
    public void Validate_Pointers()
    {
        // A pointed structure holding a pointer of its own.
        var nested = TF.Head + "struct Blk { [pointer=Dir] uint8 q; uint8 b; }\ndirectory Dir { type Blk; }\n[extension=\"nst\"]\ndocument P { [pointer=Dir] uint8 p; [dataheap] uint8[*] heap; }\n";
        Assert.Empty(Errors(TF.Set(nested)[0], TF.Doc(nested, [1, 3, 9, 1, 5], "nst")));
        // A scalar directory type landing on an array.
        var scalar = TF.Head + "directory Sc { type uint8; }\n[extension=\"sca\"]\ndocument Q { [pointer=Sc] uint8 p; uint8[2] arr; }\n";
        Assert.Contains("Type of node does not correspond schema", Errors(TF.Set(scalar)[0], TF.Doc(scalar, [1, 7, 8], "sca")));
        // p1 points inside w; p2's structure skips its optional item, which must not drop p1's error.
        var two = TF.Head + "struct Opt { uint8 t; AcceptRule t == 0; }\nstruct Blk { Opt o optional; uint8 b; }\ndirectory Dir { type Blk; }\n[extension=\"pp\"]\ndocument P { [pointer=Dir] uint8 p1; [pointer=Dir] uint8 p2; uint16 w; [dataheap] uint8[*] heap; }\n";
        var schema = TF.Set(two)[0];
        var bad = TF.Doc(two, [3, 4, 0x11, 0x22, 5], "pp");
        Assert.Contains("Pointer points to a wrong location", Errors(schema, bad));
        // A validator whose run threw validates the next document on its own pointers.
        var validator = new BinValidator(schema);
        Assert.Throws<BinException>(() => validator.Validate(bad, null));
        Assert.True(validator.Validate(TF.Doc(two, [4, 4, 0x11, 0x22, 5], "pp"), null));
    }

    [Fact]
    public void Validate_WrongByteOrder_Reported() => Assert.Contains("Value node has wrong byte order", Validated(false).Item2);

    [Fact]
    public void WriteTo_GivesBackBytesRead()
    {
        var ms = new MemoryStream();
        TF.Doc().WriteTo(ms);
        Assert.Equal(TF.Data, ms.ToArray());
    }

    [Fact]
    public void FindNodeByPosition_And_Enumerator_WalkTree()
    {
        var doc = TF.Doc();
        Assert.Equal("3,4660,1,10,2,9 8,-", string.Join(",", new long[] { 0, 5, 6, 8, 15, 21, 22 }.Select(p => doc.FindNodeByPosition(p) is { } n ? TF.Str(n) : "-")));
        var all = new BinDocumentEnumerator(doc).ToList();
        Assert.Same(doc, all[0]);
        Assert.Equal("0,0,4,6,6,7,9,9,10,12,12,13,15,15,16,20", string.Join(",", all.Select(n => n.Position)));
    }
}
