using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TriExporterNET
{
    /// <summary>
    /// The ship material: environment-mapped, textured and lit. Technique 0 draws without and
    /// technique 1 with the Pgs map.
    /// </summary>
    class EnvironmentMapEffect : Effect
    {
        public EnvironmentMapEffect(GraphicsDevice device)
            : base(device, (byte[])Microsoft.Windows.Forms.Xna.Properties.Resources.ResourceManager.GetObject("EnvironmentMapEffect"))
        {
        }

        public Matrix World { set { Parameters["World"].SetValue(value); } }
        public Matrix View { set { Parameters["View"].SetValue(value); } }
        public Matrix Projection { set { Parameters["Projection"].SetValue(value); } }
        public TextureCube EnvironmentMap { set { Parameters["EnvironmentMap"].SetValue(value); } }
        public Texture2D Texture { set { Parameters["Texture"].SetValue(value); } }
        public Texture2D NormalMap { set { Parameters["NormalMap"].SetValue(value); } }
        public Texture2D Pgs { set { Parameters["Pgs"].SetValue(value); } }
        public float FresnelFactor { set { Parameters["FresnelFactor"].SetValue(value); } }
        public float Alpha { set { Parameters["Alpha"].SetValue(value); } }
        public Vector3 DiffuseColor { set { Parameters["DiffuseColor"].SetValue(value); } }
        public Vector3 EmissiveColor { set { Parameters["EmissiveColor"].SetValue(value); } }

        /// <summary>
        /// The usual three-light rig: a warm key light, a fill light from the other side and a cool
        /// back light, over a dark blue ambient.
        /// </summary>
        public void EnableDefaultLighting()
        {
            SetLight(0, new Vector3(-0.5265408f, -0.5735765f, -0.6275069f), new Vector3(1, 0.9607844f, 0.8078432f), new Vector3(1, 0.9607844f, 0.8078432f));
            SetLight(1, new Vector3(0.7198464f, 0.3420201f, 0.6040227f), new Vector3(0.9647059f, 0.7607844f, 0.4078432f), new Vector3(0, 0, 0));
            SetLight(2, new Vector3(0.4545195f, -0.7660444f, 0.4545195f), new Vector3(0.3231373f, 0.3607844f, 0.3937255f), new Vector3(0.3231373f, 0.3607844f, 0.3937255f));
            Parameters["AmbientLightColor"].SetValue(new Vector3(0.05333332f, 0.09882354f, 0.1819608f));
        }

        private void SetLight(int light, Vector3 direction, Vector3 diffuse, Vector3 specular)
        {
            Parameters["DirLight" + light + "Direction"].SetValue(direction);
            Parameters["DirLight" + light + "DiffuseColor"].SetValue(diffuse);
            Parameters["DirLight" + light + "SpecularColor"].SetValue(specular);
        }
    }
}
