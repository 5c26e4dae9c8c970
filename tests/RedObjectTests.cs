/*
 * Checks the .red text parser. Nested keys become dynamic members holding raw text, and "-" items
 * become lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Red;
using Xunit;

public class RedObjectTests
{
    [Fact]
    public void ParsesAShipDescription()
    {
        dynamic red;
        using (var stream = Sample.LoadAll().Single(e => e.FullName == Sample.Alpha).GetStream())
        {
            red = new RedObject(stream);
        }

        // Values stay as their raw text, so numbers are strings and quoted values keep their
        // quotes.
        Assert.Equal("10.0", red.boundingSphereRadius);
        // The key "object" is reached as object_.
        Assert.Equal("\"res:/dx9/model/ship/alpha/alpha.gr2\"", red.highDetailMesh.object_.geometryResPath);
        var areas = (List<object>)red.highDetailMesh.object_.opaqueAreas;
        Assert.Equal(new[] { "0", "1" }, areas.Select(a => (string)((dynamic)a).index));
    }

    [Fact]
    public void ReadsNestingListsAndContinuedValues()
    {
        const string text =
            "type: \"Ship\"\n" +
            "object:\n" +
            "    name: \"multi\n" +
            "        line\"\n" +
            "    values: [1,\n" +
            "        2, 3]\n" +
            "    spaced: [4,\n" +
            "        5]  \n" +
            "    quoted: \"two\n" +
            "        lines\"\t\n" +
            "    empty: []\n" +
            "list:\n" +
            "-   name: \"a\"\n" +
            "    child:\n" +
            "        deep: 1\n" +
            "-   &anchor: 2\n" +
            "after: 3\n" +
            "alias:\n" +
            "    *ref: 4\n";
        // This text covers four cases. Continued lines are joined with one space and trailing
        // spaces or tabs are dropped. "[]" becomes an empty list. An &anchor item gives an empty
        // object. A *ref key under alias leaves it an empty string.
        dynamic red = new RedObject(new MemoryStream(Encoding.ASCII.GetBytes(text)));

        Assert.Equal("\"Ship\"", red.type);
        Assert.Equal("\"multi line\"", red.object_.name);
        Assert.Equal("[1, 2, 3]", red.object_.values);
        Assert.Equal("[4, 5]", red.object_.spaced);
        Assert.Equal("\"two lines\"", red.object_.quoted);
        Assert.Empty((List<object>)red.object_.empty);
        var list = (List<object>)red.list;
        Assert.Equal(2, list.Count);
        Assert.Equal("\"a\"", ((dynamic)list[0]).name);
        Assert.Equal("1", ((dynamic)list[0]).child.deep);
        Assert.Equal(0, ((RedObject)list[1]).Count);
        // Going back to no indentation returns to the top level after the list.
        Assert.Equal("3", red.after);
        Assert.Equal("", red.alias);
    }
}
