using Gartalia.BinaryDOM;
using Gartalia.DOMUtils;
using Xunit;

namespace BinaryDOM.Tests;

public class ExpressionTests
{
    [Theory]
    [InlineData("recs.val", "10,20,30")]
    [InlineData("recs[1].val", "20")]
    [InlineData("recs[kind == 1].val", "10,30")]
    [InlineData("10 - 2*3 + 1", "5")]
    [InlineData("n * 2 + 1 == 7 && be != 0", "True")]
    [InlineData("n < 3 || !(be == 4660)", "False")]
    [InlineData("~recs[0].kind", "254")]
    [InlineData("lookup(\"Kinds\", recs[1].kind)", "image")]
    [InlineData("count(recs)", "3")]
    [InlineData("sum(recs.val)", "60")]
    [InlineData("sizeof(recs)", "9")]
    [InlineData("Plug::Twice(n)", "6")]
    public void SelectNodes_EvaluatesQuery(string query, string expected) => Assert.Equal(expected, TF.Q(TF.Doc(), query));

    [Fact]
    public void Conversions_LeaveLookupEntryAlone()
    {
        var doc = TF.Doc();
        Assert.Equal("True", TF.Q(doc, "lookup(\"Kinds\", 1) || n"));
        Assert.Equal("text", TF.Q(doc, "lookup(\"Kinds\", 1)"));
    }

    [Fact]
    public void SelectSingleNode_GivesOneNode() => Assert.Equal("30", TF.Str(TF.Doc().SelectSingleNode("recs[2].val")));

    [Theory]
    [InlineData("n +")]
    [InlineData("1 2")]
    public void MalformedQuery_ThrowsCompileException(string query) => Assert.Throws<CompileException>(() => TF.Doc().SelectNodes(query));

    [Fact]
    public void UnknownPluginFunction_Throws() =>
        Assert.Equal("Cannot load encoding handler", Assert.Throws<BinException>(() => TF.Doc().SelectNodes("Plug::Nope(n)")).Message);
}
