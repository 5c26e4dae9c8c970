/*
 * Checks that StuffFileEntry reads each archive's index, that entry reads stay within their own
 * bytes, and that headers which cannot be parsed throw.
 */
using System.IO;
using System.Linq;
using System.Text;
using Stuff;
using Xunit;

public class StuffFileEntryTests
{
    [Fact]
    public void LoadAllReadsEveryArchiveIndex()
    {
        int loading = 0;
        // Loading is raised once per archive, and the sample folder has two.
        System.EventHandler counter = (sender, e) => loading++;
        StuffFileEntry.Loading += counter;
        var entries = Sample.LoadAll();
        StuffFileEntry.Loading -= counter;

        Assert.Equal(2, loading);
        Assert.Equal(11, entries.Count);
        // The entries come back sorted by FullName.
        Assert.Equal(entries.Select(e => e.FullName).OrderBy(n => n), entries.Select(e => e.FullName));
        var readme = entries[0];
        // The readme sits under the path "()".
        Assert.Equal(@"()\readme.txt", readme.FullName);
        Assert.Equal("()", readme.Path);
        Assert.Equal("alpha.red", entries.Single(e => e.FullName == Sample.Alpha).Name);
        // Each archive's data starts after its own index and its entries fill it to the end.
        foreach (var archive in entries.GroupBy(e => e.StuffFullName))
        {
            Assert.Equal(new FileInfo(archive.Key).Length, archive.Min(e => e.Offset) + archive.Sum(e => e.Length));
        }
    }

    [Fact]
    public void GetBytesAndGetStreamGiveExactlyTheEntry()
    {
        var entries = Sample.LoadAll();
        var readme = entries.Single(e => e.Name == "readme.txt");
        Assert.Equal("Sample game folder for the model viewer.\n", Encoding.ASCII.GetString(readme.GetBytes()));

        // The ship's description is followed by its mesh in the archive: a read stops at its end.
        var red = entries.Single(e => e.FullName == Sample.Alpha);
        using (var stream = red.GetStream())
        {
            var buffer = new byte[4096];
            // The buffer is larger than the entry, yet the read returns exactly Length, and the
            // next read returns 0.
            Assert.Equal(red.Length, stream.Read(buffer, 0, buffer.Length));
            Assert.Equal(0, stream.Read(buffer, 0, buffer.Length));
            Assert.StartsWith("type: \"Ship\"", Encoding.ASCII.GetString(buffer));
        }
    }

    [Theory]
    [InlineData(new byte[] { 0, 0, 0, 0x80, 1, 0, 0, 0, (byte)'a', 0 }, typeof(InvalidDataException))]
    [InlineData(new byte[] { 1, 0, 0, 0, 0, 8, 0, 0, (byte)'a', 0 }, typeof(InvalidDataException))]
    [InlineData(new byte[] { 1, 0, 0, 0, 5, 0, 0, 0, (byte)'a', (byte)'b' }, typeof(EndOfStreamException))]
    public void CreateRefusesABadHeader(byte[] header, System.Type error)
    {
        // Assert.Throws requires the exact exception type, so each header must throw the type
        // listed with it rather than a derived type.
        Assert.Throws(error, () => StuffFileEntry.Create(new MemoryStream(header), 0, "bad.stuff"));
    }
}
