/*
 * Draws an XNA Model as a scene object. It lights the model with either its own directional light
 * or the scene's global one, and places it using the active camera and the object's GlobalMatrix.
 * Each Draw reconfigures every effect of every mesh before drawing that mesh.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN.Managers;

namespace XNaN.Objects
{
    public class ModelObject : DrawableObject
    {

        /// <summary>
        /// Returns the model.
        /// </summary>
        public Model Model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        private Model m_model;
        private XNaN.Objects._3D.DirectionalLight m_directionalLight;
                
        public ModelObject()
            : base()
        {
        }

        public ModelObject(ModelObject toCopy)
            : base(toCopy)
        {
            // Copies the references, so the copy draws the same Model with the same light setting.
            m_model = toCopy.m_model;
            m_directionalLight = toCopy.m_directionalLight;
        }

        public override void Draw()
        {
            // Absolute bone transforms place each mesh relative to the model root. They are
            // recomputed on every call into a fresh array.
            Matrix[] transforms = new Matrix[Model.Bones.Count];
            Model.CopyAbsoluteBoneTransformsTo(transforms);

                //Draw each mesh, applying lighting and camera matrices
                foreach (ModelMesh mesh in Model.Meshes)
                {
                    // The foreach casts each effect to BasicEffect, so a mesh using any other
                    // effect type throws here.
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.LightingEnabled = true; // turn on the lighting subsystem.
                        effect.PreferPerPixelLighting = true;

                        // Without its own light, the object uses Scene.GlobalDirectionalLight,
                        // read at draw time so changes to it apply on the next draw.
                        if (m_directionalLight == null)
                        {
                            effect.DirectionalLight0.DiffuseColor = Scene.GlobalDirectionalLight.DiffuseColor;
                            effect.DirectionalLight0.SpecularColor = Scene.GlobalDirectionalLight.SpecularColor;
                            effect.DirectionalLight0.Direction = Scene.GlobalDirectionalLight.Direction;
                            effect.DirectionalLight0.Enabled = Scene.GlobalDirectionalLight.Enabled;
                        }
                        else
                        {
                            effect.DirectionalLight0.DiffuseColor = m_directionalLight.DiffuseColor;
                            effect.DirectionalLight0.SpecularColor = m_directionalLight.SpecularColor;
                            effect.DirectionalLight0.Direction = m_directionalLight.Direction;
                            effect.DirectionalLight0.Enabled = m_directionalLight.Enabled;
                        }

                        effect.AmbientLightColor = Scene.Ambient;
                        
                        //set up matrices
                        effect.View = Manager.Camera.ActiveCamera.View;
                        effect.Projection = Manager.Camera.ActiveCamera.Projection;
                        // The bone transform is applied first and then GlobalMatrix, so the mesh
                        // is placed within the model before the model is placed in the world.
                        effect.World = transforms[mesh.ParentBone.Index] * GlobalMatrix;
                    }
                    mesh.Draw();
                }

        }
    }
}
