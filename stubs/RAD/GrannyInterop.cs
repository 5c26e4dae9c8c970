// Stand-in for the native Granny 3D SDK (granny2) and its interop, which can't be had here. It reads
// one mesh from a plain layout (README.md), all little-endian: int32 vertexCount, indexCount,
// groupCount; groupCount x (int32 materialIndex, triFirst, triCount); vertexCount x 14 float32
// (position, normal, tangent, binormal, uv); indexCount x int32. Like the SDK it hands out native
// memory: a file is one block holding its file info, the mesh table, the mesh, then the groups,
// vertices and indices as read.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RAD
{
    [StructLayout(LayoutKind.Sequential)]
    public struct gFileInfo
    {
        public int MeshCount;
        public IntPtr Meshes;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Mesh
    {
        public int VertexCount, IndexCount, TriangleGroupCount;
        public IntPtr TriangleGroups, Vertices, Indices;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Groups
    {
        public int MaterialIndex, TriFirst, TriCount;
    }

    public static class GrannyInterop
    {
        const int BytesPerVertex = 14 * 4, BytesPerIndex = 4;

        static readonly IntPtr pngbt33332 = Marshal.AllocHGlobal(IntPtr.Size);

        /// <summary>The address of a cell holding the position, normal, tangent, binormal, uv vertex type.</summary>
        public static readonly IntPtr GrannyPNGBT33332VertexType = Marshal.AllocHGlobal(IntPtr.Size);

        static GrannyInterop()
        {
            Marshal.WriteIntPtr(GrannyPNGBT33332VertexType, pngbt33332);
        }

        public static T Convert<T>(this IntPtr ptr)
        {
            return (T)Marshal.PtrToStructure(ptr, typeof(T));
        }

        public static IntPtr GrannyReadEntireFileFromMemory(int memorySize, byte[] memory)
        {
            var mesh = new Mesh { VertexCount = BitConverter.ToInt32(memory, 0), IndexCount = BitConverter.ToInt32(memory, 4), TriangleGroupCount = BitConverter.ToInt32(memory, 8) };
            int data = 12 + mesh.TriangleGroupCount * Marshal.SizeOf(typeof(Groups)) + mesh.VertexCount * BytesPerVertex + mesh.IndexCount * BytesPerIndex;
            if (memorySize < data)
            {
                throw new InvalidDataException("Mesh data is shorter than its counts");
            }
            int meshes = Marshal.SizeOf(typeof(gFileInfo)), meshAt = meshes + IntPtr.Size, groupsAt = meshAt + Marshal.SizeOf(typeof(Mesh));
            var file = Marshal.AllocHGlobal(groupsAt + data - 12);
            Marshal.StructureToPtr(new gFileInfo { MeshCount = 1, Meshes = file + meshes }, file, false);
            Marshal.WriteIntPtr(file + meshes, file + meshAt);
            mesh.TriangleGroups = file + groupsAt;
            mesh.Vertices = mesh.TriangleGroups + mesh.TriangleGroupCount * Marshal.SizeOf(typeof(Groups));
            mesh.Indices = mesh.Vertices + mesh.VertexCount * BytesPerVertex;
            Marshal.StructureToPtr(mesh, file + meshAt, false);
            Marshal.Copy(memory, 12, mesh.TriangleGroups, data - 12);
            return file;
        }

        /// <summary>A file's info stands at the start of its block.</summary>
        public static IntPtr GrannyGetFileInfo(IntPtr file)
        {
            return file;
        }

        public static int GrannyGetMeshVertexCount(IntPtr mesh)
        {
            return mesh.Convert<Mesh>().VertexCount;
        }

        public static int GrannyGetMeshBytesPerIndex(IntPtr mesh)
        {
            return BytesPerIndex;
        }

        public static int GrannyGetMeshIndexCount(IntPtr mesh)
        {
            return mesh.Convert<Mesh>().IndexCount;
        }

        public static int GrannyGetMeshTriangleGroupCount(IntPtr mesh)
        {
            return mesh.Convert<Mesh>().TriangleGroupCount;
        }

        public static IntPtr GrannyGetMeshTriangleGroups(IntPtr mesh)
        {
            return mesh.Convert<Mesh>().TriangleGroups;
        }

        /// <summary>Copies the indices at bytesPerIndex bytes each (4 or 2).</summary>
        public static void GrannyCopyMeshIndices(IntPtr mesh, int bytesPerIndex, IntPtr destination)
        {
            var m = mesh.Convert<Mesh>();
            for (int i = 0; i < m.IndexCount; i++)
            {
                int index = Marshal.ReadInt32(m.Indices, i * BytesPerIndex);
                if (bytesPerIndex == 2)
                {
                    Marshal.WriteInt16(destination, i * 2, (short)index);
                }
                else
                {
                    Marshal.WriteInt32(destination, i * 4, index);
                }
            }
        }

        /// <summary>Only the position, normal, tangent, binormal, uv vertex type is held.</summary>
        public static void GrannyCopyMeshVertices(IntPtr mesh, IntPtr vertexType, IntPtr destination)
        {
            if (vertexType != pngbt33332)
            {
                throw new ArgumentException("Vertex type not held by this mesh", "vertexType");
            }
            var m = mesh.Convert<Mesh>();
            var vertices = new byte[m.VertexCount * BytesPerVertex];
            Marshal.Copy(m.Vertices, vertices, 0, vertices.Length);
            Marshal.Copy(vertices, 0, destination, vertices.Length);
        }

        public static void GrannyFreeFile(IntPtr file)
        {
            Marshal.FreeHGlobal(file);
        }
    }
}
