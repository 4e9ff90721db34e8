/*
 * Checks how BinSchemaSet loads schema text: a full schema that uses many top-level constructs,
 * schema files placed in the program's schema folder, and broken schemas that must be refused with
 * an error on the right line. Schema text is first written to disk through TF, and then loaded
 * from that path.
 */
using Gartalia.BinaryDOM;
using Gartalia.DOMUtils;
using Xunit;

namespace BinaryDOM.Tests;

public class SchemaTests
{
    [Fact]
    public void FullSchema_LoadsValid()
    {
        // The included file defines Common, and the main schema pulls it in by its full temp path;
        // the assertion expects Common's IsPrivate to be True.
        var inc = TF.File("inc.bdi", "struct Common { uint8 tag; }\n");
        var s = TF.Set(TF.Head + TF.Plug + $"include \"{inc}\"\n" + @"
[helpstring=""a record""]
struct Rec { uint16 id; char[4] label; }
struct Blk { uint8 a; }
[extension=""rec,dat"", mime_type=""application/x-rec""]
document File {
    uint8 n;
    Rec[2] fixed;
    uint8[n * 2] computed;
    [pointer=Dir] Common c;
    uint8[*] rest;
}
view V { source Rec; type uint8[*]; ContentEncoding ""Plug::Rev""; ConversionRule label; }
directory Dir { type Blk; PointerRule tag + 1; AcceptRule tag != 0; }
dictionary Kinds { 1 = ""text"", 2 = ""image"", }
")[0];
        var d = s.Documents.Single();
        // One joined string compares all the facts at once, so a failure shows every one of them
        // together.
        Assert.Equal("rec,dat|application/x-rec|True|V|Dir|Kinds", $"{string.Join(",", d.Extensions)}|{string.Join(",", d.MimeTypes)}|{s.FindStructure("Common").IsPrivate}|{s.Views.Single().Name}|{s.Directory.Single().Name}|{s.Dictionaries.Single().Name}");
    }

    [Fact]
    public void LoadSchemas_ReadsSchemaFolder()
    {
        var dir = FileManager.GetFolder(FileLocation.LOC_BINSCHEMAS);
        // Both files sit in the shared schema folder, and finally deletes them whatever the
        // asserts do.
        string good = Path.Combine(dir, "BinaryDOM.Tests.good.bdi"), bad = Path.Combine(dir, "BinaryDOM.Tests.bad.bdi");
        File.WriteAllText(good, TF.Head + "document FolderDoc { uint8 x; }\n");
        File.WriteAllText(bad, TF.Head + "struct A { uint8 x }\n");
        try
        {
            var set = new BinSchemaSet();
            // The check is at least one, since the folder may hold other schemas besides these
            // two.
            Assert.True(set.LoadSchemas() >= 1);
            Assert.Contains(set, s => s.FindStructure("FolderDoc") != null);
            // The bad file lacks a semicolon but must not stop the folder load. It must give
            // exactly one error entry keyed by file name, and that entry must hold errors.
            Assert.NotEmpty(set.SchemaErrors.Single(e => e.File == Path.GetFileName(bad)));
        }
        finally { File.Delete(good); File.Delete(bad); }
    }

    [Theory]
    [InlineData("struct A {\n uint8 x\n uint8 y;\n}\n", "Misplaced or incorrect 'uint8'")]
    [InlineData("struct A {\n uint8 x;\n Missing y;\n}\n", "Unknown structure 'Missing'")]
    [InlineData("document D {\n uint8 n;\n uint8[n +] d;\n}\n", "Incorrect expression 'n +'")]
    public void BadSchema_RefusedWithLine(string body, string message)
    {
        var set = new BinSchemaSet();
        Assert.False(set.LoadSchema(TF.File("bad.bdi", TF.Head + body)));
        // Head takes the file's first line, so the third line of each body is the fourth line of
        // the file; each body puts its fault on that line.
        Assert.Contains(set.SchemaErrors.Single(), e => e.Exception.LineNumber == 4 && e.Exception.Message.Contains(message));
    }
}
