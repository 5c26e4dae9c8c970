/*
 * Builds a drawable mesh from a list of archive entries: it picks a universe cube map, parses the
 * Red file named by redfile, follows its geometry path to a Granny file, and copies that file's
 * indices and vertices into GPU buffers. The index range is split into one EVEMeshPart per
 * triangle group. The opaque areas of the Red object then give each part its textures, loaded once
 * per path and shared through the textures cache, and its colour parameters. Paths taken from the
 * Red data are normalised before they are matched exactly against each entry's FullName, and the
 * model's bounding sphere is read last.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RAD;
using System.Runtime.InteropServices;
using Red;
using Stuff;
using System;
using System.Globalization;
using AlphaSubmarines;

namespace TriExporterNET.Engine
{
    partial class EVEMesh
    {
        /// <summary>
        /// Parts are stored in triangle-group order, so an opaque area's numeric index picks its
        /// part by position in this list.
        /// </summary>
        public List<EVEMeshPart> meshParts = new List<EVEMeshPart>();               // the mesh parts that we will be drawing
        /// <summary>
        /// Keyed by the normalised resource path, so parts that name the same file share one
        /// texture object.
        /// </summary>
        public Dictionary<string, Texture> textures = new Dictionary<string, Texture>();     // every texture that this mesh uses. 

        /// <summary>
        /// Everything is loaded here, and the order matters: the Granny file must exist before
        /// parts exist, and parts must exist before opaque areas can give them textures and
        /// colours.
        /// </summary>
        public EVEMesh(GraphicsDevice device, string redfile, List<StuffFileEntry> List)
        {
            GraphicsDevice = device;
            effect = new BasicEffect(device);

            //standard universe cube map so we don't have to look for one: 
            if (cube != null) { cube.Dispose(); }
            // Only entries whose name ends in "_cube.dds" and also contains "universe" are cube
            // map candidates.
            var list = List.Where(x => x.FullName.EndsWith("_cube.dds") && x.FullName.Contains("universe")).ToList();
            bool outer = true;
            // Cube maps are tried in random order, each once, until one loads. If none loads, the
            // cube is left without a map.
            while (outer && list.Count > 0)
            {
                var thisfile = list[rnd.Next(0, list.Count)];
                // Removing the pick keeps it from being tried again and makes the list shrink, so
                // the loop ends even when no map loads.
                list.Remove(thisfile);
                if (thisfile != null)
                {
                    using (var s = thisfile.GetStream())
                    {
                        DDSLib.DDSFromStream(s, device, 0, false, out cube);
                        // A null result leaves outer true, so the next random candidate is tried.
                        if (cube != null)
                            outer = false;
                    }
                }
            }

            var redEntry = List.FirstOrDefault(x => x.FullName == redfile);
            dynamic loadedRed;
            // The Red object is used through dynamic, so member names such as highDetailMesh or
            // opaqueAreas are bound at run time and a missing member throws instead of failing to
            // compile.
            using (var ms = redEntry.GetStream()) { loadedRed = new Red.RedObject(ms); }
            dynamic graphicObject = null;
            try
            {
                // The high-detail mesh is preferred; if the member is absent, the binder exception
                // is swallowed and graphicObject stays null.
                graphicObject = loadedRed.highDetailMesh.object_;
            }
            catch
            {
            }

            if (graphicObject == null)
            {
                // Fallback to the plain mesh member when no high-detail object was found.
                try { graphicObject = loadedRed.mesh; }
                catch { }

            }
            var grannyPath = (string)graphicObject.geometryResPath;
            // Normalisation example: "res:/dx9/model/a.gr2" loses its colon and quotes, gets
            // backslashes and is lower-cased to res\dx9\model\a.gr2, the form used by the entry
            // names it is compared against.
            grannyPath = grannyPath.Replace(":", "").Replace("/", "\\").Replace("\"", "").ToLower();

            var geoFile = List.FirstOrDefault(x => x.FullName == grannyPath);
            var grannyByteArray = geoFile.GetBytes();

            var filePtr = GrannyInterop.GrannyReadEntireFileFromMemory(grannyByteArray.Length, grannyByteArray);
            var info = GrannyInterop.GrannyGetFileInfo(filePtr);
            var fileInfo = info.Convert<gFileInfo>();
            // Meshes is read as a pointer and only the mesh it points at is loaded, so a Granny
            // file with several meshes contributes just that one.
            var mesh = fileInfo.Meshes.Convert<IntPtr>();
            var meshInfo = mesh.Convert<Mesh>();

            var vertexCount = GrannyInterop.GrannyGetMeshVertexCount(mesh);
            var bytesPerIndex = GrannyInterop.GrannyGetMeshBytesPerIndex(mesh);
            var indexCount = GrannyInterop.GrannyGetMeshIndexCount(mesh);
            var triangleGroupCount = GrannyInterop.GrannyGetMeshTriangleGroupCount(mesh);
            var tgPtr = GrannyInterop.GrannyGetMeshTriangleGroups(mesh);

            // load index buffer

            int[] indices = new int[indexCount];
            var handle = GCHandle.Alloc(indices, GCHandleType.Pinned);

            // The element size passed is that of an int (4 bytes), so indices arrive as 32-bit
            // values whatever bytesPerIndex reports; the array is pinned so the native copy can
            // write into managed memory without the collector moving it.
            GrannyInterop.GrannyCopyMeshIndices(mesh, Marshal.SizeOf(indices[0]), handle.AddrOfPinnedObject());
            handle.Free();
            // Building the buffer from int gives a 32-bit index buffer that matches the copied
            // data.
            IndexBuffer = new IndexBuffer(device, indices[0].GetType(), indexCount, BufferUsage.WriteOnly);
            IndexBuffer.SetData<int>(indices, 0, indexCount);


            // Each triangle group record is read at tgPtr plus its position times the size of
            // Groups. TriFirst counts triangles while the index buffer counts indices, so it is
            // multiplied by 3: a group starting at triangle 10 starts at index 30.
            var parts = Enumerable.Range(0, triangleGroupCount).Select(x => IntPtr.Add(tgPtr, Marshal.SizeOf(typeof(Groups)) * x).Convert<Groups>()).Select(tg => new EVEMeshPart()
            {
                TriangleCount = tg.TriCount,
                TriangleFirst = tg.TriFirst * 3
            }).ToArray();

            meshParts.AddRange(parts);

            VertexCount = vertexCount;
            var verts = new MVPTNTB[vertexCount];
            handle = GCHandle.Alloc(verts, GCHandleType.Pinned);
            // Vertices are converted by Granny into the PNGBT33332 layout; MVPTNTB must have the
            // same byte layout, or the vertex buffer will read the copied data wrongly.
            GrannyInterop.GrannyCopyMeshVertices(mesh, GrannyInterop.GrannyPNGBT33332VertexType.Convert<IntPtr>(), handle.AddrOfPinnedObject());
            handle.Free();

            vertexBuffer = new VertexBuffer(device, typeof(MVPTNTB), vertexCount, BufferUsage.WriteOnly);
            vertexBuffer.SetData(verts);

            // The Granny file is released only after indices, vertices and triangle groups are
            // copied into managed arrays, since the pointers used above point into its memory.
            GrannyInterop.GrannyFreeFile(filePtr);
            var opaqueRenderPass = (List<dynamic>)graphicObject.opaqueAreas;
            // A member isTransparent set to false is added to each opaque area, and that value is
            // later copied to its part.
            var opaqueRenderPassArr = opaqueRenderPass.Select(x => { x.isTransparent = false; return x; }).ToList();
            foreach (var z in opaqueRenderPassArr)
            {
                var partIndex = 0;
                // An index that is missing or not a number leaves partIndex at 0, so such an area
                // styles the first part.
                try { partIndex = int.Parse(z.index); }
                catch { }
                // Areas whose index is beyond the number of triangle groups are skipped rather
                // than creating parts.
                if (partIndex < meshParts.Count)
                {
                    var resources = (List<dynamic>)z.effect.resources;
                    var parameters = (List<dynamic>)z.effect.parameters;
                    meshParts[partIndex].IsTransparent = z.isTransparent;
                    //DiffuseMap
                    var dif = resources.FirstOrDefault(x => x.name == "\"DiffuseMap\"");
                    if (dif != null)
                    {
                        var difs = dif.resourcePath.Replace(":", "").Replace("/", "\\").Replace("\"", "").ToLower();
                        // A texture is read from the archive only the first time its path is seen;
                        // later parts reuse the cached entry.
                        if (!textures.ContainsKey(difs))
                        {
                            var entry = List.FirstOrDefault(x => x.FullName == difs);
                            // If no entry matches the path, nothing is cached and the part keeps
                            // no diffuse map.
                            if (entry != null)
                            {
                                using (var s = entry.GetStream())
                                {
                                    Texture2D tex = null;
                                    DDSLib.DDSFromStream(s, device, 0, false, out tex);
                                    textures[difs] = tex;
                                }
                            }
                        }
                        if (textures.ContainsKey(difs))
                        {
                            // The part stores the cache key, not the texture, so drawing code must
                            // look it up in textures.
                            meshParts[partIndex].DiffuseMap = difs;
                        }
                    }

                    //glow map
                    var glow = resources.FirstOrDefault(x => x.name == "\"GlowNormalSpecularMap\"");
                    // The glow, pgs and mask maps are optional like the diffuse map.
                    if (glow != null)
                    {
                        var glows = glow.resourcePath.Replace(":", "").Replace("/", "\\").Replace("\"", "").ToLower();
                        if (!textures.ContainsKey(glows))
                        {
                            var entry = List.FirstOrDefault(x => x.FullName == glows);
                            if (entry != null)
                            {
                                using (var s = entry.GetStream())
                                {
                                    Texture2D tex = null;
                                    DDSLib.DDSFromStream(s, device, 0, false, out tex);
                                    textures[glows] = tex;
                                }
                            }
                        }
                        if (textures.ContainsKey(glows))
                        {
                            // Stored as a key into textures, in the same way as the diffuse map.
                            meshParts[partIndex].GlowNormalSpecularMap = glows;
                        }
                    }

                    //pgs map
                    var pgs = resources.FirstOrDefault(x => x.name == "\"PgsMap\"");
                    if (pgs != null)
                    {
                        var pgss = pgs.resourcePath.Replace(":", "").Replace("/", "\\").Replace("\"", "").ToLower();
                        if (!textures.ContainsKey(pgss))
                        {
                            var entry = List.FirstOrDefault(x => x.FullName == pgss);
                            if (entry != null)
                            {
                                using (var s = entry.GetStream())
                                {
                                    Texture2D tex = null;
                                    DDSLib.DDSFromStream(s, device, 0, false, out tex);
                                    textures[pgss] = tex;
                                }
                            }
                        }
                        if (textures.ContainsKey(pgss))
                        {
                            // The pgs path is kept only when the texture cache holds it, as with
                            // the other maps.
                            meshParts[partIndex].Pgs = pgss;
                        }
                    }

                    //mask map
                    var mask = resources.FirstOrDefault(x => x.name == "\"MaskMap\"");
                    if (mask != null)
                    {
                        var masks = mask.resourcePath.Replace(":", "").Replace("/", "\\").Replace("\"", "").ToLower();
                        if (!textures.ContainsKey(masks))
                        {
                            var entry = List.FirstOrDefault(x => x.FullName == masks);
                            if (entry != null)
                            {
                                using (var s = entry.GetStream())
                                {
                                    Texture2D tex = null;
                                    DDSLib.DDSFromStream(s, device, 0, false, out tex);
                                    textures[masks] = tex;
                                }
                            }
                        }
                        if (textures.ContainsKey(masks))
                        {
                            // The mask path is set only when its texture was found in the archive
                            // or loaded earlier.
                            meshParts[partIndex].MaskMap = masks;
                        }
                    }



                    //diffuse color
                    var diffuseColor = parameters.FirstOrDefault(x => x.name == "\"MaterialDiffuseColor\"");
                    if (diffuseColor != null)
                    {
                        try
                        {
                            string data = diffuseColor.value.Replace("[", "").Replace("]", "");
                            // Example: a value of "[1.0, 0.5, 0.25, 1.0]" loses its brackets, is
                            // split on commas and parsed with the invariant culture, giving {1,
                            // 0.5, 0.25, 1}; leading spaces after commas are accepted by
                            // float.Parse.
                            meshParts[partIndex].MaterialDiffuseColor = data.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                        }
                        catch
                        {
                            try
                            {
                                // Fallback for values stored as separate v1, v2 and v3 members:
                                // they are written into the array the part already holds, leaving
                                // any fourth element unchanged. If this also fails, the part keeps
                                // its existing colour.
                                var data = meshParts[partIndex].MaterialDiffuseColor;
                                data[0] = float.Parse(diffuseColor.v1, CultureInfo.InvariantCulture);
                                data[1] = float.Parse(diffuseColor.v2, CultureInfo.InvariantCulture);
                                data[2] = float.Parse(diffuseColor.v3, CultureInfo.InvariantCulture);
                            }
                            catch { }
                        }
                    }

                    //MaskDiffuseColor
                    var maskDiffuseColor = parameters.FirstOrDefault(x => x.name == "\"MaskDiffuseColor\"");
                    if (maskDiffuseColor != null)
                    {
                        try
                        {
                            string data = maskDiffuseColor.value.Replace("[", "").Replace("]", "");
                            // Same bracketed-list parse as the diffuse colour, with the same v1 to
                            // v3 fallback below.
                            meshParts[partIndex].MaskDiffuseColor = data.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                        }
                        catch
                        {
                            try
                            {
                                var data = meshParts[partIndex].MaskDiffuseColor;
                                data[0] = float.Parse(maskDiffuseColor.v1, CultureInfo.InvariantCulture);
                                data[1] = float.Parse(maskDiffuseColor.v2, CultureInfo.InvariantCulture);
                                data[2] = float.Parse(maskDiffuseColor.v3, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                            }
                        }
                    }

                    //GlowColor
                    var glowColor = parameters.FirstOrDefault(x => x.name == "\"GlowColor\"");
                    if (glowColor != null)
                    {
                        try
                        {
                            string data = glowColor.value.Replace("[", "").Replace("]", "");
                            // Glow colour is parsed the same way; if both forms fail, the part
                            // keeps its current glow colour.
                            meshParts[partIndex].GlowColor = data.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                        }
                        catch
                        {
                            try
                            {
                                var data = meshParts[partIndex].GlowColor;
                                data[0] = float.Parse(glowColor.v1, CultureInfo.InvariantCulture);
                                data[1] = float.Parse(glowColor.v2, CultureInfo.InvariantCulture);
                                data[2] = float.Parse(glowColor.v3, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                            }
                        }
                    }


                }

            }

            try
            {
                string boundingSphereCenter = loadedRed.boundingSphereCenter.Replace("[", "").Replace("]", "");
                var points = boundingSphereCenter.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                // Only the first three parsed numbers are used; any parse or binding failure falls
                // back to the origin.
                modelCenter = new Vector3(points[0], points[1], points[2]);
            }
            catch
            {
                modelCenter = new Vector3(0, 0, 0);
            }
            // Unlike the centre, the radius has no fallback, so a missing or unparsable radius
            // throws out of the constructor.
            modelRadius = float.Parse(loadedRed.boundingSphereRadius, CultureInfo.InvariantCulture);
        }
    }


}
