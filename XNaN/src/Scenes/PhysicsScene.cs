/*
 * Adds a Farseer physics simulator to a scene. The simulator is created with the given gravity,
 * stepped in Update before the base scene update, and exposed alongside the library's factory
 * singletons. Helpers map a physics body back to its scene object, push bodies away from a point,
 * and trace a sprite cell into a collision outline.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using XNaN.Objects;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Factories;
using XNaN.Graphics;

namespace XNaN.Scenes
{
    public class PhysicsScene : Scene
    {
        private PhysicsSimulator m_simulator;

        /// <summary>
        /// Gets the physics simulator provided by the physics scene.
        /// </summary>
        public PhysicsSimulator PhysicsSimulator
        {
            get { return m_simulator; }
        }

        public static BodyFactory BodyFactory
        {
            get { return FarseerGames.FarseerPhysics.Factories.BodyFactory.Instance; }
        }

        public static GeomFactory GeomFactory
        {
            get { return FarseerGames.FarseerPhysics.Factories.GeomFactory.Instance; }
        }

        public static JointFactory JointFactory
        {
            get { return FarseerGames.FarseerPhysics.Factories.JointFactory.Instance; }
        }

        public static SpringFactory SpringFactory
        {
            get { return FarseerGames.FarseerPhysics.Factories.SpringFactory.Instance; }
        }

        /// <summary>
        /// Create an instance of a physics scene.
        /// </summary>
        public PhysicsScene(Vector2 gravity)
        {
            m_simulator = new PhysicsSimulator(gravity);
        }

        public TransformObject GetObjectFromPhysicsBody(ContainerObject nodeToSearch, Body physicsBody)
        {
            // Searches depth-first, checking a node before its children and returning the first
            // match. A node that is not a TransformObject ends the search along that branch, and
            // null means no match.
            if (nodeToSearch is TransformObject)
            {
                if (((TransformObject)nodeToSearch).PhysicsBody == physicsBody)
                    return (TransformObject)nodeToSearch;

                for (int i = 0; i < nodeToSearch.Children.Count; i++)
                {
                    TransformObject node = GetObjectFromPhysicsBody(Manager.Objects[nodeToSearch.Children[i]], physicsBody);
                    if (node != null)
                        return node;
                }
            }

            return null;
        }

        public void ApplyExplosion(Vector2 position, float range, float force)
        {
            List<TransformObject> objectsInRange = new List<TransformObject>();

            GetObjectsInRange(ref objectsInRange, Root, position, range);

            foreach (TransformObject entity in objectsInRange)
            {
                if (entity.PhysicsBody != null)
                {
                    Vector2 direction = entity.GlobalPosition - position;

                    // An object exactly at the centre has no direction to normalise and receives
                    // no impulse.
                    if (direction == Vector2.Zero) continue;

                    direction.Normalize();
                    float distanceFromObjectSquared = (entity.GlobalPosition - position).LengthSquared();
                    // Falls off with squared distance: with range 10, an object 5 away gets 1 -
                    // 25/100 = 0.75 of force, and one at the edge gets none.
                    float exponentialConstant = 1.0f - distanceFromObjectSquared / (range * range);

                    entity.PhysicsBody.ApplyImpulse(direction * force * exponentialConstant);
                }
            }
        }

        public static Vertices GetVerticesFromSprite(SpriteSheet spriteSheet)
        {
            // Reads only the top-left cell of the sheet, so the outline follows the first sprite's
            // pixels.
            uint[] sourceData = new uint[spriteSheet.SpriteWidth * spriteSheet.SpriteHeight];
            Rectangle source = new Rectangle(0, 0, spriteSheet.SpriteWidth, spriteSheet.SpriteHeight);
            spriteSheet.Texture.GetData<uint>(0, source, sourceData, 0, spriteSheet.SpriteWidth * spriteSheet.SpriteHeight);

            Vertices texVertices = Vertices.CreatePolygon(sourceData, spriteSheet.SpriteWidth, spriteSheet.SpriteHeight);

            // Both axes are divided by SpriteHeight, so the outline is one unit tall and keeps its
            // aspect ratio; a 64-wide, 32-tall cell becomes 2 units wide.
            Vector2 scaleFactor = new Vector2(1.0f / spriteSheet.SpriteHeight, 1.0f / spriteSheet.SpriteHeight);
            texVertices.Scale(ref scaleFactor);

            return texVertices;
        }

        public override void Update(float deltaTime)
        {
            // Collisiondetect. 
            m_simulator.Update(Convert.ToSingle(Manager.Scene.GameTime.ElapsedGameTime.TotalSeconds), deltaTime);

            // Runs after the simulator has been stepped with the elapsed game time in seconds and
            // with deltaTime.
            base.Update(deltaTime);
        }
    }
}
