/*
 * Shared helpers for the tests. TF writes schema and data into a per-run temp folder under unique
 * names and loads them into a BinSchemaSet, asserting success and reporting the collected error
 * messages otherwise. It also turns query results into comparable strings. Main and Data form a
 * default schema and a matching document. Twice and Rev are plugin classes that the schemas reach
 * through the Plug namespace, which points at this test assembly. The tests in this assembly run
 * one at a time, so the static counters see one caller at a time.
 */
using Gartalia.BinaryDOM;
using Gartalia.BinaryDOM.Plugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BinaryDOM.Tests;

/// <summary>Writes schemas and data into a temp folder and loads them.</summary>
static class TF
{
    public const string Head = "GartaliaBinaryDataDefinitionFileInfo { version 2; }\n";
    /// <summary>
    /// One folder per run, named with a fresh GUID so separate runs don't share files; static
    /// initialisation creates it on first use of TF.
    /// </summary>
    public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "BinaryDOM.Tests." + Guid.NewGuid().ToString("N"))).FullName;
    static TF()
    {
        // Deletion errors are swallowed, so a file still held open can't throw during unload or
        // exit.
        EventHandler clean = (s, e) => { try { Directory.Delete(Dir, true); } catch { } };
        AppDomain.CurrentDomain.DomainUnload += clean;
        AppDomain.CurrentDomain.ProcessExit += clean;
    }

    // The test assembly itself is the plugin (rooted location).
    public static string Plug => $"namespace Plug {{ type DotNet; location \"{typeof(Twice).Assembly.Location}\"; }}\n";

    public static readonly string Main = Head + Plug + @"
dictionary Kinds { 1 = ""text"", 2 = ""image"", }
struct Rec { uint8 kind; uint16 val; }
struct A { uint8 tag; uint16 x; AcceptRule tag == 1; }
struct B { uint8 tag; uint32be y; }
[extension=""tst"", mime_type=""application/x-test""]
document Test {
    uint32 n;
    uint16be be;
    Rec[n] recs;
    (A | B) alt;
    A opt optional;
    uint8[*] rest;
}
";
    // n=3, be=0x1234, recs (1,10) (2,20) (1,30), alt = B (tag 2 fails A), opt absent, rest 9 8
    public static readonly byte[] Data = [3, 0, 0, 0, 0x12, 0x34, 1, 10, 0, 2, 20, 0, 1, 30, 0, 2, 0, 0, 1, 0, 9, 8];

    /// <summary>
    /// Schema text is written as ASCII bytes.
    /// </summary>
    public static string File(string name, string text) => File(name, System.Text.Encoding.ASCII.GetBytes(text));
    public static string File(string name, byte[] data)
    {
        var p = Path.Combine(Dir, name);
        // Overwrites any earlier file of the same name.
        System.IO.File.WriteAllBytes(p, data);
        return p;
    }

    /// <summary>
    /// Shared counter that gives each schema and document file a new name across all calls, e.g.
    /// s1.bdi for a Set and then d2.tst for the data of the same Doc call.
    /// </summary>
    static int n;
    public static BinSchemaSet Set(params string[] schemas)
    {
        var set = new BinSchemaSet();
        foreach (var s in schemas)
            Assert.True(set.LoadSchema(File("s" + ++n + ".bdi", s)), string.Join("; ", set.SchemaErrors.SelectMany(e => e).Select(e => e.Exception.Message)));
        return set;
    }

    public static BinStreamDocument Doc(string schema = null, byte[] data = null, string ext = "tst")
    {
        var set = Set(schema ?? Main);
        // The default ext 'tst' matches the extension attribute of Main's Test document.
        var doc = set.LoadDocument(File("d" + ++n + "." + ext, data ?? Data), true, false);
        Assert.True(doc != null, string.Join("; ", set.DocumentErrors.SelectMany(e => e).Select(e => e.Exception.Message)));
        return doc;
    }

    /// <summary>Query results joined: values as text, structs by description.</summary>
    public static string Q(BinNode node, string query) => string.Join(",", node.SelectNodes(query).ChildNodes.Select(Str));
    /// <summary>
    /// Values print through ToString, value arrays as their elements joined by spaces, and anything
    /// else by Description; with Data, the rest array reads '9 8'.
    /// </summary>
    public static string Str(BinNode n) => n is BinValue v ? v.Value.ToString() : n is BinValueArray a ? string.Join(" ", Enumerable.Range(0, (int)a.Count).Select(i => a.GetValue(i))) : n.Description;
}

/// <summary>Plugin function Plug::Twice(x) = 2x.</summary>
public class Twice : IExternalFunction
{
    public string PluginName => "Twice";
    public string PluginDescription => "2x";
    /// <summary>
    /// The argument's Value must be a boxed Int64, or the unboxing cast throws; 21 gives 42 as an
    /// Int64 value.
    /// </summary>
    public BinNode Calculate(BinNodeCollection p) => BinDocument.CreateValue(TypeCode.Int64, 2 * (long)((BinValue)p[0]).Value);
}

/// <summary>Converter: reverses the bytes (its own inverse).</summary>
public class Rev : IStreamConverter
{
    public string PluginName => "Rev";
    public string PluginDescription => "reverse";
    /// <summary>
    /// Buffers the whole source and then writes it reversed, so 1 2 3 comes out 3 2 1; ConvertBack
    /// can therefore reuse it.
    /// </summary>
    public void Convert(Stream src, Stream dst) { var m = new MemoryStream(); src.CopyTo(m); var b = m.ToArray(); Array.Reverse(b); dst.Write(b, 0, b.Length); }
    public void ConvertBack(Stream src, Stream dst) => Convert(src, dst);
}
