// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Graphics), the renderer, which no
// registry serves for net48. It draws no pixels and runs no shaders: the device records, for the
// current frame, each indexed draw and each text drawn, so a test can see what the viewer draws.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public enum PrimitiveType { TriangleList }
    public enum BufferUsage { None, WriteOnly }
    public enum SurfaceFormat { Color }
    public enum CubeMapFace { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }
    public enum VertexElementFormat { Vector2, Vector3 }
    public enum VertexElementUsage { Position, Normal, Tangent, Binormal, TextureCoordinate }

    public class BlendState
    {
        public static readonly BlendState Opaque = new BlendState(), AlphaBlend = new BlendState();
    }

    public class DepthStencilState
    {
        public static readonly DepthStencilState Default = new DepthStencilState();
    }

    public class RasterizerState
    {
        public static readonly RasterizerState CullNone = new RasterizerState();
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;

        public Viewport(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float AspectRatio
        {
            get { return Height == 0 ? 0 : (float)Width / Height; }
        }
    }

    /// <summary>One recorded DrawIndexedPrimitives call.</summary>
    public class DrawCall
    {
        public int StartIndex, PrimitiveCount;
        public BlendState BlendState;
        /// <summary>What the last EffectPass.Apply() applied: its technique and the parameter values.</summary>
        public EffectTechnique Technique;
        public Dictionary<string, object> Parameters;
    }

    public class GraphicsDevice
    {
        public Viewport Viewport { get; set; }
        public BlendState BlendState { get; set; }
        public DepthStencilState DepthStencilState { get; set; }
        public RasterizerState RasterizerState { get; set; }
        public IndexBuffer Indices { get; set; }
        public VertexBuffer VertexBuffer { get; private set; }

        /// <summary>The current frame's draws and texts; Clear starts a new frame.</summary>
        public readonly List<DrawCall> Draws = new List<DrawCall>();
        public readonly List<string> Texts = new List<string>();
        internal DrawCall applied = new DrawCall();

        public void Clear(Color color)
        {
            Draws.Clear();
            Texts.Clear();
        }

        public void SetVertexBuffer(VertexBuffer vertexBuffer)
        {
            VertexBuffer = vertexBuffer;
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
            Draws.Add(new DrawCall { StartIndex = startIndex, PrimitiveCount = primitiveCount, BlendState = BlendState, Technique = applied.Technique, Parameters = applied.Parameters });
        }
    }

    public class EffectParameter
    {
        public object Value { get; private set; }

        public void SetValue(Matrix value) { Value = value; }
        public void SetValue(Vector3 value) { Value = value; }
        public void SetValue(float value) { Value = value; }
        public void SetValue(Texture value) { Value = value; }
    }

    /// <summary>The compiled code is not read, so a parameter exists once it is asked for.</summary>
    public class EffectParameterCollection
    {
        internal readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                if (!parameters.TryGetValue(name, out parameter))
                {
                    parameters[name] = parameter = new EffectParameter();
                }
                return parameter;
            }
        }
    }

    public class EffectPass
    {
        readonly Effect effect;
        readonly EffectTechnique technique;

        internal EffectPass(Effect effect, EffectTechnique technique)
        {
            this.effect = effect;
            this.technique = technique;
        }

        public void Apply()
        {
            effect.GraphicsDevice.applied = new DrawCall { Technique = technique, Parameters = effect.Parameters.parameters.ToDictionary(p => p.Key, p => p.Value.Value) };
        }
    }

    /// <summary>Each technique has one pass.</summary>
    public class EffectTechnique
    {
        public readonly int Index;
        public readonly List<EffectPass> Passes;

        internal EffectTechnique(Effect effect, int index)
        {
            Index = index;
            Passes = new List<EffectPass> { new EffectPass(effect, this) };
        }
    }

    /// <summary>The compiled code is not read, so a technique exists once its index is asked for.</summary>
    public class EffectTechniqueCollection
    {
        readonly Effect effect;
        readonly List<EffectTechnique> techniques = new List<EffectTechnique>();

        internal EffectTechniqueCollection(Effect effect)
        {
            this.effect = effect;
        }

        public EffectTechnique this[int index]
        {
            get
            {
                while (techniques.Count <= index)
                {
                    techniques.Add(new EffectTechnique(effect, techniques.Count));
                }
                return techniques[index];
            }
        }
    }

    public class Effect
    {
        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        public Effect(GraphicsDevice graphicsDevice, byte[] effectCode)
        {
            GraphicsDevice = graphicsDevice;
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection(this);
            CurrentTechnique = Techniques[0];
        }
    }

    public class ModelMeshPart
    {
        public int StartIndex, PrimitiveCount;
        public Effect Effect { get; set; }
    }

    public class ModelMesh
    {
        public readonly List<ModelMeshPart> MeshParts = new List<ModelMeshPart>();

        public void Draw()
        {
            foreach (var part in MeshParts)
            {
                foreach (var pass in part.Effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    part.Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 0, part.StartIndex, part.PrimitiveCount);
                }
            }
        }
    }

    /// <summary>Compiled model content is not read: a model has the meshes its content holds, none here.</summary>
    public class Model
    {
        public readonly List<ModelMesh> Meshes = new List<ModelMesh>();

        internal Model()
        {
        }
    }

    public class SpriteFont
    {
        internal SpriteFont()
        {
        }
    }

    public class SpriteBatch
    {
        readonly GraphicsDevice device;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        /// <summary>Leaves its own blend state on the device, as the real one does.</summary>
        public void Begin()
        {
            device.BlendState = BlendState.AlphaBlend;
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            device.Texts.Add(text);
        }

        public void End()
        {
        }
    }

    public abstract class Texture : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Texture2D : Texture
    {
        public readonly int Width, Height;
        public Array Pixels { get; private set; }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format)
        {
            Width = width;
            Height = height;
        }

        public void SetData<T>(T[] data) where T : struct
        {
            Pixels = data;
        }
    }

    public class TextureCube : Texture
    {
        public readonly int Size;
        public readonly Array[] Faces = new Array[6];

        public TextureCube(GraphicsDevice graphicsDevice, int size, bool mipMap, SurfaceFormat format)
        {
            Size = size;
        }

        public void SetData<T>(CubeMapFace cubeMapFace, T[] data) where T : struct
        {
            Faces[(int)cubeMapFace] = data;
        }
    }

    public class VertexBuffer
    {
        public readonly int VertexCount;
        public Array Data { get; private set; }

        public VertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int vertexCount, BufferUsage usage)
        {
            VertexCount = vertexCount;
        }

        public void SetData<T>(T[] data) where T : struct
        {
            Data = data;
        }
    }

    public class IndexBuffer
    {
        public readonly int IndexCount;
        public Array Data { get; private set; }

        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int indexCount, BufferUsage usage)
        {
            IndexCount = indexCount;
        }

        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            Data = data.Skip(startIndex).Take(elementCount).ToArray();
        }
    }

    public interface IVertexType
    {
        VertexDeclaration VertexDeclaration { get; }
    }

    public class VertexDeclaration
    {
        public readonly VertexElement[] Elements;

        public VertexDeclaration(params VertexElement[] elements)
        {
            Elements = elements;
        }
    }

    public struct VertexElement
    {
        public int Offset, UsageIndex;
        public VertexElementFormat VertexElementFormat;
        public VertexElementUsage VertexElementUsage;

        public VertexElement(int offset, VertexElementFormat elementFormat, VertexElementUsage elementUsage, int usageIndex)
        {
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }
    }
}
