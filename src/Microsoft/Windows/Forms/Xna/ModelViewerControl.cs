/*
 * A Windows Forms control that uses XNA to render an EVEMesh in front of a sky sphere and overlays
 * a frames-per-second counter. Initialize loads the font, the sky shader and the sphere from
 * embedded resources through the nested ResourceContentManager, then hooks Application.Idle so the
 * control repaints continuously. Each repaint runs Draw, which places the camera from the model's
 * center and radius and draws the sky, then the opaque mesh parts, then the transparent ones.
 * KeyDown1 changes the rotation and zoom fields that Draw reads on the next frame, and Dispose
 * removes the idle handler.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using System.Diagnostics;
using System.IO;
using TriExporterNET.Engine;
using TriExporterNET;

namespace Microsoft.Windows.Forms.Xna
{
    class ModelViewerControl : GraphicsDeviceControl
    {
        public EVEMesh Model
        {
            get { return model; }
            // Zoom is reset only when a mesh is assigned; assigning null leaves the offset
            // unchanged, and Draw then renders only the fps text.
            set { model = value; if (model != null) { zoomOffset = 0; } }
        }
        EVEMesh model;
        Effect SkySphereEffect;
        Model SkySphere;
        TriExporterNET.BasicEffect basicEffect;
        TriExporterNET.EnvironmentMapEffect evnEffect;
        /// <summary>
        /// Copied from the model on each frame that has a mesh, so KeyDown1 sizes its zoom steps
        /// from the last mesh drawn; before that, modelRadius is 0 and the Up and Down keys do
        /// nothing.
        /// </summary>
        Vector3 modelCenter;
        float modelRadius;

        /// <summary>
        /// Time gathered since the last fps update; lastTime holds the stopwatch reading from the
        /// previous Draw.
        /// </summary>
        TimeSpan elapsedTime = TimeSpan.Zero;
        TimeSpan lastTime = TimeSpan.Zero;
        SpriteFont font;
        Stopwatch timer;
        /// <summary>
        /// While true, Draw derives the rotation from the clock; while false, the Left and Right
        /// keys step it by hand.
        /// </summary>
        bool rotationenabled = true;
        float zoomOffset = 0;
        TextureCube cube;
        int frameRate = 0;
        int frameCounter = 0;
        SpriteBatch spriteBatch;
        EventHandler idle;

        /// <summary>
        /// Loads content from the project's embedded resources instead of files on disk.
        /// </summary>
        class ResourceContentManager : ContentManager
        {
            public ResourceContentManager(IServiceProvider provider) :
                base(provider)
            {
            }

            protected override System.IO.Stream OpenStream(string assetName)
            {
                // The resource stored under the asset name must be a byte array, or the cast
                // fails.
                return new MemoryStream((byte[])Properties.Resources.ResourceManager.GetObject(assetName));
            }
        }

        protected override void Initialize()
        {
            timer = Stopwatch.StartNew();

            var cm = new ResourceContentManager(this.Services);

            font = cm.Load<SpriteFont>("SpriteFont1");
            SkySphereEffect = cm.Load<Effect>("SkySphere");
            SkySphere = cm.Load<Model>("SphereHighPoly");
            evnEffect = new TriExporterNET.EnvironmentMapEffect(GraphicsDevice);
            basicEffect = new TriExporterNET.BasicEffect(GraphicsDevice);
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Invalidating whenever the message queue empties makes the control repaint
            // continuously, which drives the rotation and the fps count, until the control is
            // disposed.
            Application.Idle += idle = delegate { Invalidate(); };

            // Every sky sphere part gets the custom effect, so ModelMesh.Draw uses the shader
            // whose parameters Draw sets on each frame.
            foreach (var i in SkySphere.Meshes)
            {
                foreach (var e in i.MeshParts)
                {
                    e.Effect = SkySphereEffect;
                }
            }
        }


        protected override void Draw()
        {
            frameCounter++;
            String fps = string.Format("fps: {0}", frameRate);

            TimeSpan currentTime = timer.Elapsed;
            elapsedTime += (currentTime - lastTime);


            // Subtracting one second keeps the remainder, so a total of 1.02 s carries 0.02 s into
            // the next count.
            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
            }

            lastTime = currentTime;

            if (model != null)
            {
                if (rotationenabled)
                    rotation = (float)currentTime.TotalSeconds / 4;

                modelCenter = model.modelCenter;
                modelRadius = model.modelRadius;

                // The camera sits above and behind the center at (0, d, 2d) with d = modelRadius +
                // zoomOffset; for radius 10 that is (0, 10, 20). Once d drops below zero the camera
                // passes through to the other side.
                Vector3 cameraPosition = modelCenter;
                cameraPosition.Z += (modelRadius + zoomOffset) * 2;
                cameraPosition.Y += (modelRadius + zoomOffset);

                float aspectRatio = GraphicsDevice.Viewport.AspectRatio;

                // Clip planes scale with the mesh: a radius of 10 gives 0.1 and 1000, which keeps
                // the depth range proportional to the model.
                float nearClip = modelRadius / 100;
                float farClip = modelRadius * 100;


                Matrix rot = Matrix.CreateRotationY(rotation);
                Matrix view = Matrix.CreateLookAt(cameraPosition, modelCenter, Vector3.Up);
                // A field of view of 1 radian, about 57 degrees.
                Matrix projection =
                    Matrix.CreatePerspectiveFieldOfView(1, aspectRatio,
                                                        nearClip, farClip);

                // The sky uses the same Y rotation folded into its view, so it turns together with
                // the model.
                SkySphereEffect.Parameters["ViewMatrix"].SetValue(rot * view);
                SkySphereEffect.Parameters["ProjectionMatrix"].SetValue(projection);
                SkySphereEffect.Parameters["SkyboxTexture"].SetValue(EVEMesh.cube);

                foreach (var i in SkySphere.Meshes)
                {
                    i.Draw();
                }

                // Device states are reset after drawing the sky. Culling is off, so back faces of
                // the mesh stay visible.
                GraphicsDevice.BlendState = BlendState.Opaque;
                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                GraphicsDevice.SetVertexBuffer(model.vertexBuffer);
                GraphicsDevice.Indices = Model.IndexBuffer;

                // Opaque parts go first with depth writes, so the transparent parts drawn later
                // blend over them.
                foreach (var i in model.meshParts.Where(x => !x.IsTransparent))
                {
                    evnEffect.World = rot;
                    evnEffect.View = view;
                    evnEffect.Projection = projection;
                    evnEffect.EnvironmentMap = EVEMesh.cube;

                    if (i.DiffuseMap != null)
                    {
                        evnEffect.FresnelFactor = 8f;
                        evnEffect.Texture = (Texture2D)(Model.textures[i.DiffuseMap]);
                        if (i.GlowNormalSpecularMap != null)
                        {
                            evnEffect.NormalMap = (Texture2D)(Model.textures[i.GlowNormalSpecularMap]);
                        }
                        if (i.Pgs != null)
                        {
                            evnEffect.Pgs = (Texture2D)(Model.textures[i.Pgs]);
                            // Technique 1 is used when the part has a Pgs map and technique 0
                            // otherwise. Any effect property a part does not set keeps the value
                            // from the part drawn before it.
                            evnEffect.CurrentTechnique = evnEffect.Techniques[1];
                        }
                        else
                        {
                            evnEffect.CurrentTechnique = evnEffect.Techniques[0];
                        }
                        // Diffuse color is brightened by 1.5, so a channel of 0.6 becomes 0.9.
                        evnEffect.DiffuseColor = new Vector3(
                            i.MaterialDiffuseColor[0] * 1.5f,
                            i.MaterialDiffuseColor[1] * 1.5f,
                            i.MaterialDiffuseColor[2] * 1.5f);
                        evnEffect.EmissiveColor = new Vector3(
                            i.GlowColor[0],
                            i.GlowColor[1],
                            i.GlowColor[2]);
                    }
                    else
                    {
                        // Untextured parts are drawn white, with the texture and technique left
                        // over from the previous part.
                        evnEffect.DiffuseColor = new Vector3(1, 1, 1);
                    }

                    evnEffect.EnableDefaultLighting();

                    foreach (var pass in evnEffect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        // TriangleFirst is passed as the starting index into the shared index
                        // buffer, and TriangleCount is the number of triangles to draw from there.
                        GraphicsDevice.DrawIndexedPrimitives(
                            PrimitiveType.TriangleList, 0, 0, model.VertexCount, i.TriangleFirst, i.TriangleCount);
                    }
                }


                // Alpha blending for the second pass. Depth testing stays on, so transparent parts
                // hidden behind opaque ones are not drawn.
                GraphicsDevice.BlendState = BlendState.AlphaBlend;
                foreach (var i in model.meshParts.Where(x => x.IsTransparent))
                {
                    evnEffect.World = rot;
                    evnEffect.View = view;
                    evnEffect.Projection = projection;
                    evnEffect.EnvironmentMap = EVEMesh.cube;

                    if (i.DiffuseMap != null)
                    {
                        // Transparent parts get a fixed alpha of 0.9 and a weaker fresnel term,
                        // and no glow.
                        evnEffect.Alpha = 0.9f;
                        evnEffect.FresnelFactor = 0.8f;
                        evnEffect.Texture = (Texture2D)(Model.textures[i.DiffuseMap]);
                        evnEffect.DiffuseColor = new Vector3(
                            i.MaterialDiffuseColor[0],
                            i.MaterialDiffuseColor[1],
                            i.MaterialDiffuseColor[2]);
                        if (i.Pgs != null)
                        {
                            evnEffect.Pgs = (Texture2D)(Model.textures[i.Pgs]);
                            evnEffect.CurrentTechnique = evnEffect.Techniques[1];
                        }
                        else
                        {
                            evnEffect.CurrentTechnique = evnEffect.Techniques[0];
                        }
                        evnEffect.EmissiveColor = new Vector3(0,0,0);
                    }
                    else
                    {
                        evnEffect.DiffuseColor = new Vector3(1, 1, 1);
                    }

                    evnEffect.EnableDefaultLighting();

                    foreach (var pass in evnEffect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        GraphicsDevice.DrawIndexedPrimitives(
                            PrimitiveType.TriangleList, 0, 0, model.VertexCount, i.TriangleFirst, i.TriangleCount);
                    }
                }
            }

            // The counter is drawn even when there is no model: first a black copy offset by one
            // pixel as a shadow, then the white text.
            spriteBatch.Begin();
            spriteBatch.DrawString(font, fps, new Vector2(5, 5), Color.Black);
            spriteBatch.DrawString(font, fps, new Vector2(4, 4), Color.White);
            spriteBatch.End();
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the same delegate that was stored in idle; without this, Application.Idle
            // keeps the control alive and keeps invalidating it.
            Application.Idle -= idle;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Angle in radians around the Y axis, applied as the world matrix and also folded into the
        /// sky's view.
        /// </summary>
        float rotation = 0;

        /// <summary>
        /// The host must attach this to a KeyDown event. Space toggles automatic rotation, Up and
        /// Down zoom, and Left and Right turn the model by 0.15 rad while rotation is paused.
        /// </summary>
        public void KeyDown1(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Space:
                    rotationenabled = !rotationenabled;
                    break;
                case Keys.Up:
                    // Each step is 1% of the radius: with radius 10, one press of Up lowers d by
                    // 0.1 and moves the camera closer.
                    zoomOffset -= modelRadius / 100;
                    break;
                case Keys.Down:
                    zoomOffset += modelRadius / 100;
                    break;
                case Keys.Left:
                    if (!rotationenabled)
                        rotation += 0.15f;
                    break;
                case Keys.Right:
                    if (!rotationenabled)
                        rotation -= 0.15f;
                    break;
            }
        }
    }
}
