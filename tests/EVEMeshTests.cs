/*
 * Checks that EVEMesh builds its mesh parts, index data, textures, material colours and bounds
 * from the sample ship's description in the stuff archives. Most tests go through Load. Load
 * writes an edited copy of that description to a temporary file, adds it as an extra entry under a
 * new name, and builds the mesh from that entry. This lets each test change one detail of the
 * description and see how the mesh reacts.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Graphics;
using Stuff;
using TriExporterNET.Engine;
using Xunit;

public class EVEMeshTests
{
    /// <summary>
    /// Prefix of the texture paths the sample description names; tests append suffixes such as
    /// _d.dds to it.
    /// </summary>
    const string Ship = @"res\dx9\model\ship\alpha\alpha";

    /// <summary>Loads the sample ship, its description first changed by edit.</summary>
    static EVEMesh Load(System.Func<string, string> edit)
    {
        var entries = Sample.LoadAll();
        var path = Path.GetTempFileName();
        // The edit function receives the description decoded as ASCII, and its result is written
        // out as the whole temporary file.
        File.WriteAllText(path, edit(Encoding.ASCII.GetString(entries.Single(e => e.FullName == Sample.Alpha).GetBytes())));
        // Offset is left at its default, so reads begin at the start of the temporary file. Length
        // comes from the written file, so it covers the edited text even when the edit changed its
        // size.
        entries.Add(new StuffFileEntry { FullName = @"res\edited.red", StuffFullName = path, Length = (int)new FileInfo(path).Length });
        try
        {
            // The finally block deletes the file once construction returns or throws, so the
            // constructor must have read everything it needs by then.
            return new EVEMesh(new GraphicsDevice(), @"res\edited.red", entries);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void LoadsAShipFromItsDescription()
    {
        var mesh = new EVEMesh(new GraphicsDevice(), Sample.Alpha, Sample.LoadAll());

        // The second part starts at 12, which is the first part's 4 triangles times 3 indices.
        Assert.Equal(new[] { 0, 12 }, mesh.meshParts.Select(p => p.TriangleFirst));
        Assert.Equal(new[] { 4, 2 }, mesh.meshParts.Select(p => p.TriangleCount));
        Assert.Equal(5, mesh.VertexCount);
        // These are the first two triangles, and both share vertex 4.
        Assert.Equal(new[] { 0, 1, 4, 1, 2, 4 }, mesh.IndexBuffer.Data.Cast<int>().Take(6));
        // The static sky cube has all six faces loaded from the sample's cube map.
        Assert.Equal(6, EVEMesh.cube.Faces.Count(f => f != null));

        var hull = mesh.meshParts[0];
        Assert.Equal(Ship + "_d.dds", hull.DiffuseMap);
        Assert.Equal(Ship + "_ngs.dds", hull.GlowNormalSpecularMap);
        Assert.Equal(Ship + "_pgs.dds", hull.Pgs);
        Assert.Equal(Ship + "_d.dds", mesh.meshParts[1].DiffuseMap);
        Assert.Null(mesh.meshParts[1].Pgs);
        // There are three textures, not four: both parts name the same _d.dds, and it is held once
        // under its path.
        Assert.Equal(3, mesh.textures.Count);
        Assert.Equal(4, ((Texture2D)mesh.textures[hull.DiffuseMap]).Width);

        Assert.Equal(new[] { 0.6f, 0.5f, 0.4f, 1f }, hull.MaterialDiffuseColor);
        Assert.Equal(new[] { 1f, 0.5f, 0f, 1f }, hull.GlowColor);
        Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 1f }, mesh.meshParts[1].MaterialDiffuseColor);

        Assert.Equal(10f, mesh.modelRadius);
        Assert.Equal(1f, mesh.modelCenter.Y);
    }

    [Fact]
    public void AnUnreadableAreaIndexMeansPartZeroAndOnePastThePartsIsSkipped()
    {
        // "hull" cannot be read as a number, so that area falls to part 0. Index 2 is one past the
        // two parts, so it is ignored and part 1 keeps its defaults.
        var mesh = Load(red => red.Replace("index: 0", "index: hull").Replace("index: 1", "index: 2"));

        Assert.Equal(new[] { 0.6f, 0.5f, 0.4f, 1f }, mesh.meshParts[0].MaterialDiffuseColor);
        Assert.Null(mesh.meshParts[1].DiffuseMap);
        Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 1f }, mesh.meshParts[1].MaterialDiffuseColor);
    }

    [Fact]
    public void AnAreaWithoutADiffuseMapLeavesItsPartWithoutOne()
    {
        // Only text from the second area onwards is renamed, so the first area keeps its diffuse
        // map.
        var mesh = Load(red => red.Substring(0, red.IndexOf("index: 1")) + red.Substring(red.IndexOf("index: 1")).Replace("\"DiffuseMap\"", "\"DetailMap\""));

        Assert.Equal(Ship + "_d.dds", mesh.meshParts[0].DiffuseMap);
        Assert.Null(mesh.meshParts[1].DiffuseMap);
        Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 1f }, mesh.meshParts[1].MaterialDiffuseColor);
    }

    [Fact]
    public void AShipLoadsWithoutASkyWhenNoCubeMapLoads()
    {
        var entries = Sample.LoadAll().Where(e => !e.FullName.EndsWith("_cube.dds")).ToList();
        Assert.Equal(2, new EVEMesh(new GraphicsDevice(), Sample.Alpha, entries).meshParts.Count);

        var text = entries.Single(e => e.FullName.EndsWith("readme.txt"));
        // This is a fake cube map entry whose bytes are the readme text, so it cannot load as a
        // texture.
        entries.Add(new StuffFileEntry { FullName = @"res\dx9\texture\universe\text_cube.dds", StuffFullName = text.StuffFullName, Offset = text.Offset, Length = text.Length });
        // The ten-second wait fails the test if the load hangs instead of giving up on the sky.
        Assert.True(Task.Run(() => new EVEMesh(new GraphicsDevice(), Sample.Alpha, entries)).Wait(10000));
        // A cube map that fails to load leaves the static sky unset.
        Assert.Null(EVEMesh.cube);
    }

    [Fact]
    public void TheCentreFallsBackToTheOriginButTheRadiusIsNeeded()
    {
        var mesh = Load(red => red.Replace("boundingSphereCenter", "unused"));
        Assert.Equal(0f, mesh.modelCenter.Y);

        // A missing radius makes construction throw, whereas a missing centre is tolerated.
        Assert.ThrowsAny<System.Exception>(() => Load(red => red.Replace("boundingSphereRadius", "unused")));
    }
}
