/*
 * Holds one directional light, enabled by default, with white diffuse, black specular and
 * direction +Y.
 */
using Microsoft.Xna.Framework;

namespace XNaN.Objects._3D {
    public class DirectionalLight {
        public Vector3 DiffuseColor = new Vector3(1, 1, 1);
        public Vector3 Direction = new Vector3(0, 1, 0);
        public bool Enabled = true;
        public Vector3 SpecularColor = new Vector3(0, 0, 0);
    }
}
