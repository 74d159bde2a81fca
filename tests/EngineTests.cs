/*
 * Tests parts of the XNaN engine directly, each inside a fresh EngineGame that starts the managers
 * and loads the game's sprites, tiles and particles. Run queues the test's steps; every frame
 * Update calls the step at the head of the queue, drops it once it returns true and moves on, so a
 * step returning false is retried on the next frame. Steps hold the assertions and store values in
 * locals that later steps compare. Render draws the active scene into an off-screen target and
 * returns its pixels, and Pixel turns scene-like coordinates into an index into them. A test
 * passes only when Run returns 0, meaning every step finished before the 60-second limit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Xunit;
using XNaN;
using XNaN.Objects;
using XNaN.Objects.Collision;
using XNaN.Objects.Lights;
using XNaN.Objects.Network;
using XNaN.Objects.Sound;
using XNaN.Scenes;
using XNaN.States;

namespace BrutalQuest.Tests
{
    /// <summary>
    /// XNaN parts the game does not reach, run through the engine's own API with the real managers.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// The scene and tile XML files the tests load, read from the folder beside the test
        /// assembly.
        /// </summary>
        private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "Data");

        #region Scene XML

        [Fact]
        public void SceneXmlBuildsItsObjectsWaypointsAndHullsAndSavesAsASceneThatLoadsBack()
        {
            // A fresh Guid in the name keeps two runs from sharing the saved file; it is deleted
            // once the game has run.
            string saved = Path.Combine(Path.GetTempPath(), "EngineScene" + Guid.NewGuid().ToString("N") + ".xml");
            Assert.Equal(0, Run(() =>
            {
                Scene scene = Manager.Scene.LoadFromXML(Path.Combine(Data, "EngineScene.xml"), false);
                AssertScene(scene);

                // Both ends are the waypoints closest to two points; the expected path holds two
                // waypoints, the ones that the GetClosestWaypoint calls choose.
                LinkedList<Waypoint> path = scene.GetAStarPath(scene.GetClosestWaypoint(new Vector2(-0.2f, 0.1f)), scene.GetClosestWaypoint(new Vector2(2.1f, 0.8f)));
                Assert.Equal(new[] { scene.Waypoints[1], scene.Waypoints[3] }, path);
                // With no chain of neighbours joining them, GetAStarPath returns null rather than
                // an empty list.
                Assert.Null(scene.GetAStarPath(scene.Waypoints[0], scene.Waypoints[4]));

                // Saving, dropping the loaded scene by name and loading the saved file checks the
                // round trip: AssertScene must hold for the copy too.
                scene.StartSave(saved, true);
                // The loaded copy has the same name, EngineScene, so the first scene is taken out
                // before it is loaded.
                Manager.Scene.RemoveLoadedScene(scene.Name);
                scene = Manager.Scene.LoadFromXML(saved, false);
                AssertScene(scene);

                // A copied sprite object draws as its original: colour and flips.
                SpriteObject lamp = (SpriteObject)scene.Root.TraverseNode("Lamp");
                lamp.FlipHorizontal = true;
                // The copy constructor is given a lamp whose flip was changed after loading, so
                // the copy must take the lamp's current state.
                SpriteObject copy = new SpriteObject(lamp);
                Assert.Equal(Color.Red, copy.Color);
                Assert.True(copy.FlipHorizontal);

                // A tile loaded with no sprite saves with an empty one.
                XmlDocument tileXml = new XmlDocument();
                tileXml.LoadXml("<Tile X=\"1\" Y=\"2\" Sprite=\"\" />");
                StringWriter tileText = new StringWriter();
                using (XmlWriter writer = XmlWriter.Create(tileText))
                {
                    // The tile is built from the XML element with "Default" as its second argument
                    // and saved; its empty Sprite attribute must be written back.
                    new Tile(tileXml.DocumentElement, "Default").Save(writer);
                }
                Assert.Contains("Sprite=\"\"", tileText.ToString());

                // A sprite file with a comment before its root is read from its root.
                string sprites = Path.Combine(Path.GetTempPath(), "EngineSprites" + Guid.NewGuid().ToString("N") + ".xml");
                // An XML declaration and a comment come before Sprites, so the loader must find
                // the root element instead of reading the first node.
                File.WriteAllText(sprites, "<?xml version=\"1.0\"?><!-- Sprites --><Sprites><Sprite Name=\"Marker\"><Animation Name=\"BASE\" SpriteSheet=\"Objects\" X=\"0\" Y=\"0\" NumberOfFrames=\"1\" FramesPerSecond=\"0\" /></Sprite></Sprites>");
                Manager.Sprite.LoadSpriteSheetFromXML(sprites, false);
                // Deleting the file before the lookup shows the sprite is kept in memory once
                // loaded.
                File.Delete(sprites);
                Assert.Equal("Marker", Manager.Sprite.GetSpriteCopy("Marker").Name);
                return true;
            }));
            File.Delete(saved);
        }

        private static void AssertScene(Scene scene)
        {
            // Each check names an object by its path of node names, with dots between levels, and
            // compares one property that must survive both loading and saving.
            Assert.Equal("EngineScene", scene.Name);
            Assert.Equal(new Vector2(1, 2), ((TransformObject)scene.Root.TraverseNode("Props.Marker")).Position);
            Assert.Equal("Prop", ((SpriteObject)scene.Root.TraverseNode("Props.Crate")).Sprite.Name);
            Assert.Equal(0.5f, ((TransformObject)scene.Root.TraverseNode("Pivot")).Rotation);
            Assert.Equal(Color.Red, ((SpriteObject)scene.Root.TraverseNode("Lamp")).Color);
            Assert.Equal(2, ((TileMap)scene.Root.TraverseNode("Tiles")).Tiles.Count);
            Assert.Equal("Explosion", ((SoundEmitter)scene.Root.TraverseNode("Hum")).CueName);
            Assert.Equal("Exit", ((TextObject)scene.Root.TraverseNode("Sign")).Text);
            Assert.Equal(5, scene.Waypoints.Count);
            Assert.Equal(new[] { scene.Waypoints[0], scene.Waypoints[2], scene.Waypoints[3] }, scene.Waypoints[1].Neighbours);
            // Only one global hull is allowed; its third point must be exactly (0.3, 0.1).
            Assert.Equal(new Vector2(0.3f, 0.1f), Assert.Single(scene.GlobalShadowHulls)[2]);
        }

        #endregion

        #region Dynamic light

        [Fact]
        public void DrawLightingLightsTheFrameAroundItsLightsWithShadowsBehindTheHulls()
        {
            TimedFadeLight fading = null;
            Color[] lit = null;
            Assert.Equal(0, Run(() =>
            {
                Scene scene = Manager.Scene.LoadFromXML(Path.Combine(Data, "LightScene.xml"), false);
                Manager.Scene.SetActiveScene(scene.Name);
                // The camera is added under the scene root, then its light map is created before
                // lighting is switched on.
                scene.Root.AddChild(Manager.Camera.ActiveCamera);
                Manager.Camera.ActiveCamera.CreateLightMap();
                Manager.Graphic.DrawLighting = true;
                // The light map is drawn just before the Sign object in the draw list.
                Manager.Graphic.DrawLightMapBefore = (DrawableObject)scene.Root.TraverseNode("Sign");
                ((DrawableObject)scene.Root.TraverseNode("Pillar")).ShadowHull = new[] { new Vector2(-0.025f, -0.025f), new Vector2(0.025f, -0.025f), new Vector2(0.025f, 0.025f), new Vector2(-0.025f, 0.025f) };
                AddLight(scene, new LightSource(Manager.Sprite.GetSpriteCopy("XNaNLight"), Color.White, 1.5f), new Vector2(-0.4f, 0));
                // Yellow has no blue and shows in green, so the assertions read G for this light
                // and R for the white one.
                AddLight(scene, new TimedLight(Manager.Sprite.GetSpriteCopy("XNaNLight"), Color.Yellow, 2.5f, 30f), new Vector2(0.4f, 0));
                // Only this light is expected to leave ActiveLights by itself; the second step
                // waits for that.
                fading = new TimedFadeLight(Manager.Sprite.GetSpriteCopy("XNaNLight"), Color.Red, 1f, 0.5f, 0.2f);
                AddLight(scene, fading, new Vector2(0, 0.35f));
                // One scene update runs before the first render.
                Manager.Scene.Update(Manager.GameTime);
                lit = Render("EngineLit.png");

                // Lights fall off from their centre; lit at the same distance left and right of a light, but dark in the shadow of
                // the pillar, of the global hull and of the wall tile (not of the floor tile).
                Assert.True(Pixel(lit, -0.4f, 0).R > Pixel(lit, -0.65f, 0).R);
                // -0.65 and -0.15 are both 0.25 from the white light at -0.4, yet only the left
                // one is lit.
                Assert.True(Pixel(lit, -0.65f, 0).R > 40 && Pixel(lit, -0.15f, 0).R < 20);
                // The same pair above and below the light: 0.2 up is lit, 0.2 down is dark.
                Assert.True(Pixel(lit, -0.4f, -0.2f).R > 40 && Pixel(lit, -0.4f, 0.2f).R < 20);
                // The yellow light is at 0.4: 0.7 is 0.3 to its right and lit, 0.1 is 0.3 to its
                // left and dark.
                Assert.True(Pixel(lit, 0.7f, 0).G > 60 && Pixel(lit, 0.1f, 0).G < 20);
                // 0.05 below the red fading light at (0, 0.35).
                Assert.True(Pixel(lit, 0, 0.4f).R > 60);
                return true;
            }, () =>
            {
                // Updated each frame until the fading light has left ActiveLights.
                Manager.Scene.Update(Manager.GameTime);
                return !Manager.Graphic.ActiveLights.Contains(fading);
            }, () =>
            {
                Color[] faded = Render("EngineLitFaded.png");
                Assert.True(Pixel(faded, 0, 0.4f).R < 20);
                // The yellow light's pixel is unchanged, so only the red light's share of the
                // frame went away.
                Assert.Equal(Pixel(lit, 0.7f, 0), Pixel(faded, 0.7f, 0));

                Manager.Graphic.DrawLighting = false;
                // Unlit, the same point that was dark under lighting shows the plain grey of the
                // tile, (128, 128, 128).
                Assert.Equal(new Color(128, 128, 128), Pixel(Render("EngineUnlit.png"), 0.1f, 0));
                return true;
            }));
        }

        #endregion

        #region Field of view, models, particles, states

        [Fact]
        public void TileMapFieldOfViewDrawsOnlyTheTilesSeenFromItsPosition()
        {
            TileMap room = null;
            Color[] frame = null;
            Assert.Equal(0, Run(() =>
            {
                // With no collision objects yet, every check finds nothing.
                TransformObject mover = new TransformObject { HitBox = new HitBox(Vector2.Zero, Vector2.One) };
                Vector2 point = Vector2.Zero, end = Vector2.One;
                List<RayCollisionResult> found;
                // Each check is given a hit box at the origin and no collision object is
                // registered yet, so each must return null, an empty list or false instead of
                // throwing.
                Assert.Null(Manager.Collision.Check(mover, Vector2.One, 0));
                Assert.Null(Manager.Collision.Check(mover, Vector2.One, 0, "Glass"));
                Assert.Null(Manager.Collision.CheckOne(mover, ref point, 0));
                Manager.Collision.CheckClose(ref point, 1, out found);
                Assert.Empty(found);
                Assert.False(Manager.Collision.CheckRay(ref point, ref end, out found, false, 0));

                // The same TileScene file is loaded again later with a taller tile, in place of
                // this one.
                room = FovRoom(Path.Combine(Data, "TileScene.xml"));
                return true;
            }, () =>
            {
                // Rendered every frame until the point at (0.2, 0), behind the wall, comes out
                // black, which shows the field of view is applied.
                Manager.Scene.Update(Manager.GameTime);
                frame = Render("EngineFov.png");
                return Pixel(frame, 0.2f, 0) == Color.Black;
            }, () =>
            {
                // The tile at the position, the left room and the wall seen; the right room behind the wall not drawn.
                Assert.NotEqual(Color.Black, Pixel(frame, -0.2f, 0));
                Assert.NotEqual(Color.Black, Pixel(frame, -0.1f, 0.05f));
                Assert.NotEqual(Color.Black, Pixel(frame, 0, 0));
                Assert.Equal(Color.Black, Pixel(frame, 0.3f, -0.1f));
                // The floor straight below, behind the bottom wall, is not seen either.
                Assert.Equal(Color.Black, Pixel(frame, -0.2f, 0.3f));

                // Tiles are centred on their grid points: the left half of the wall tile (4, 1) is that tile; hit tests give its edges.
                Assert.Same(room.Get(4, 1), room.Get(new Vector2(-0.03f, -0.1f)));
                // The wall tile spans x from -0.05 to 0.05 and y from -0.15 to -0.05, which is 0.1
                // square centred on (0, -0.1), so the point (0.02, -0.08) lies inside it.
                Vector2 inWall = new Vector2(0.02f, -0.08f);
                Vector2[] inWalls = { inWall };
                // Each direction returns the wall's edge on that side, compared to four decimal
                // places.
                Assert.Equal(-0.15f, room.HitTest(ref inWall, HitTestDirection.Top).Position.Y, 4);
                Assert.Equal(-0.05f, room.HitTest(ref inWall, HitTestDirection.Bottom).Position.Y, 4);
                Assert.Equal(-0.05f, room.HitTest(ref inWall, HitTestDirection.Left).Position.X, 4);
                Assert.Equal(0.05f, room.HitTest(ref inWall, HitTestDirection.Right).Position.X, 4);
                // The array overload gives the same right edge as the single point.
                Assert.Equal(0.05f, room.HitTest(ref inWalls, HitTestDirection.Right).Position.X, 4);

                // Tiles touching by an edge make one global shadow hull.
                int hulls = room.Scene.GlobalShadowHulls.Count;
                // No tile carries an attribute of this name, yet the call still adds exactly one
                // hull.
                room.CreateGlobalShadowHullFromTiles("NoSuchAttribute");
                Assert.Equal(hulls + 1, room.Scene.GlobalShadowHulls.Count);

                // On tiles twice as high as wide, a position's row is counted in tile heights.
                room.TileSize = new Vector2(0.1f, 0.2f);
                Assert.Equal(2, room.ConvertPositionToTileFovPosition(new Vector2(0, 0.2f)).Y);

                string tall = Path.Combine(Path.GetTempPath(), "TallTileScene" + Guid.NewGuid().ToString("N") + ".xml");
                // The copy is renamed so it loads next to the first scene, and its tiles are made
                // twice as high.
                File.WriteAllText(tall, File.ReadAllText(Path.Combine(Data, "TileScene.xml")).Replace("TileScene", "TallTileScene").Replace("TileHeight=\"0.1\"", "TileHeight=\"0.2\""));
                room = FovRoom(tall);
                // The file can be deleted right away, since the scene is already in memory.
                File.Delete(tall);
                return true;
            }, () =>
            {
                Manager.Scene.Update(Manager.GameTime);
                frame = Render("EngineFovTall.png");
                // Rendered every frame until (0.3, 0) comes out black.
                return Pixel(frame, 0.3f, 0) == Color.Black;
            }, () =>
            {
                // So the view is from the tile (2, 1), which does not see the top wall's tile (1, 0).
                Assert.NotEqual(Color.Black, Pixel(frame, -0.2f, 0));
                Assert.Equal(Color.Black, Pixel(frame, -0.3f, -0.25f));
                return true;
            }));
        }

        /// <summary>
        /// Loads a tile scene, makes it active with the camera in it, and starts the field of view of its room from (-0.2, 0).
        /// </summary>
        private static TileMap FovRoom(string path)
        {
            Scene scene = Manager.Scene.LoadFromXML(path, false);
            // The camera is first detached from the scene it was in, so that it is a child of the
            // new scene only.
            Manager.Camera.ActiveCamera.RemoveFromParent();
            Manager.Scene.SetActiveScene(scene.Name);
            scene.Root.AddChild(Manager.Camera.ActiveCamera);
            TileMap room = (TileMap)scene.Root.TraverseNode("Room");
            room.UseTileFov = true;
            room.TileFovPosition = new Vector2(-0.2f, 0);
            // The field of view is computed once, from the position set just above.
            room.CalculateFov();
            return room;
        }

        [Fact]
        public void ModelObjectIsDrawnLitBetweenTheSpritesOfTheDrawList()
        {
            XNaN.Graphics.Sprite spider = null;
            List<bool> footsteps = new List<bool>();
            Assert.Equal(0, Run(() =>
            {
                Scene scene = new Scene();
                // A new Scene is registered in LoadedScenes by name, since SetActiveScene looks
                // scenes up by name.
                Manager.Scene.LoadedScenes.Add(scene.Name, scene);
                Manager.Scene.SetActiveScene(scene.Name);
                scene.Root.AddChild(Manager.Camera.ActiveCamera);
                // The scene's directional light points along -Z.
                scene.GlobalDirectionalLight.Direction = new Vector3(0, 0, -1);
                // A 2 by 1 backdrop prop at depth 0.9. The model, 0.2 wide at x 0.2 and depth 0.5,
                // covers 0.1 to 0.3, and a 0.05 prop at x 0.25 and depth 0.1 covers 0.225 to
                // 0.275.
                scene.Root.AddChild(Prop(new Vector2(2, 1), Vector2.Zero, 0.9f));
                ModelObject model = new ModelObject { Model = Quad(Manager.Graphic.GraphicsDevice), Position = new Vector2(0.2f, 0), Depth = 0.5f };
                scene.Root.AddChild(model);
                scene.Root.AddChild(Prop(new Vector2(0.05f), new Vector2(0.25f, 0), 0.1f));
                Manager.Scene.Update(Manager.GameTime);
                Color[] frame = Render("EngineModel.png");

                Assert.NotEqual(Color.Black, Pixel(frame, -0.5f, 0));
                // At 0.15 only the model covers the backdrop, and it must come out pure white,
                // lit.
                Assert.Equal(Color.White, Pixel(frame, 0.15f, 0));
                // At 0.25 the small prop lies over the model.
                Assert.NotEqual(Color.Black, Pixel(frame, 0.25f, 0));

                // A model first in the draw list is drawn with depth testing, as after a sprite.
                DepthProbe first = new DepthProbe { Model = model.Model, Depth = 0.99f };
                scene.Root.AddChild(first);
                Manager.Scene.Update(Manager.GameTime);
                Render("EngineModelFirst.png");
                // Seen is the state the device held when this model's Draw began.
                Assert.Same(DepthStencilState.Default, first.Seen);

                // A screen line drawn with a texture lies where the plain line does.
                Texture2D pixel = Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel");
                Vector2 start = new Vector2(0.1f, 0.2f), end = new Vector2(0.8f, 0.7f);
                // The frames of both calls, the second with the engine's pixel texture, must be
                // equal pixel for pixel.
                Assert.Equal(Line(() => Manager.Graphic.DrawLine(start, end, 0.01f, Color.White, false)), Line(() => Manager.Graphic.DrawLine(start, end, 0.01f, Color.White, false, pixel)));
                return true;
            }, () =>
            {
                spider = Manager.Sprite.GetSpriteCopy("Spider");
                // The walk animation is started looping.
                spider.ChangeAnimation("WALK", true);
                return true;
            }, () =>
            {
                // One update of 1/60 s per frame; 60 samples make one second of walking.
                spider.Update(1 / 60f);
                footsteps.Add(spider.CurrentAnimation.CheckTriggeredEvents("Footstep"));
                return footsteps.Count == 60;
            }, () =>
            {
                // A second of the looping walk passes its footstep frames several times; each is reported on one update only.
                Assert.Contains(true, footsteps);
                // No two updates in a row report the footstep, so each passing is reported once.
                Assert.DoesNotContain(Enumerable.Range(1, 59), i => footsteps[i] && footsteps[i - 1]);
                return true;
            }));
        }

        /// <summary>
        /// A model object that records the device's depth-stencil state when its Draw begins.
        /// </summary>
        private sealed class DepthProbe : ModelObject
        {
            public DepthStencilState Seen;

            public override void Draw()
            {
                Seen = Manager.Graphic.GraphicsDevice.DepthStencilState;
                base.Draw();
            }
        }

        /// <summary>
        /// Draws with the engine's sprite batch into a frame of the camera's size and returns its pixels.
        /// </summary>
        private static Color[] Line(Action draw)
        {
            GraphicsDevice device = Manager.Graphic.GraphicsDevice;
            Viewport viewport = Manager.Camera.ActiveCamera.Viewport;
            // A target of the camera's viewport size with no depth buffer, which is enough for a
            // flat sprite batch.
            using (RenderTarget2D frame = new RenderTarget2D(device, viewport.Width, viewport.Height))
            {
                device.SetRenderTarget(frame);
                device.Clear(Color.Black);
                Manager.Graphic.SpriteBatch.Begin();
                draw();
                Manager.Graphic.SpriteBatch.End();
                // The target is unbound before GetData reads its pixels back.
                device.SetRenderTarget(null);
                Color[] pixels = new Color[viewport.Width * viewport.Height];
                frame.GetData(pixels);
                return pixels;
            }
        }

        [Fact]
        public void ParticleSystemEmitsPooledParticlesThatTheNextSystemReuses()
        {
            Scene scene = null;
            HashSet<ContainerObject> emitted = new HashSet<ContainerObject>();
            bool drawn = false;
            Assert.Equal(0, Run(() =>
            {
                scene = new Scene();
                Manager.Scene.LoadedScenes.Add(scene.Name, scene);
                Manager.Scene.SetActiveScene(scene.Name);
                scene.Root.AddChild(Manager.Camera.ActiveCamera);
                Burst(scene);
                return true;
            }, () =>
            {
                Manager.Scene.Update(Manager.GameTime);
                // Every particle seen in any frame is collected; the last step compares the second
                // burst against this set.
                emitted.UnionWith(scene.ParticleContainer.GetChildListCopy());
                // The frame is rendered only once, while particles are alive.
                if (!drawn && scene.ParticleContainer.ChildCount > 0)
                {
                    drawn = Pixel(Render("EngineParticles.png"), 0.3f, 0) != Color.Black;
                }
                // Finished once some particles were seen and all have left the container.
                return emitted.Count > 0 && scene.ParticleContainer.ChildCount == 0;
            }, () =>
            {
                // The particles were drawn, died, and their system removed itself; the next burst takes its particles from the pool.
                Assert.True(drawn);
                Assert.Equal(2, scene.Root.ChildCount);
                Burst(scene);
                return true;
            }, () =>
            {
                Manager.Scene.Update(Manager.GameTime);
                return scene.ParticleContainer.ChildCount > 0;
            }, () =>
            {
                // Assert.Subset checks the second set is inside the first: every particle of the
                // second burst is one the first burst emitted.
                Assert.Subset(emitted, new HashSet<ContainerObject>(scene.ParticleContainer.GetChildListCopy()));
                return true;
            }));
        }

        private static void Burst(Scene scene)
        {
            // Each call takes a copy of the Explosion system, so each burst is a separate system.
            XNaN.Objects.Particles.ParticleSystem burst = Manager.Particle.GetParticleSystemCopy("Explosion");
            burst.Position = new Vector2(0.3f, 0);
            // The system removes itself from the scene once its particles are done.
            burst.RemoveWhenDone = true;
            burst.Start();
            scene.Root.AddChild(burst);
        }

        [Fact]
        public void StateMachineRunsItsCurrentStateAndGlobalStatesOnItsOwner()
        {
            List<string> log = new List<string>();
            Assert.Equal(0, Run(() =>
            {
                TransformObject owner = new TransformObject();
                StateMachine<TransformObject> machine = new StateMachine<TransformObject>(owner);
                Move drift = new Move(log, "drift", Vector2.UnitY);
                machine.ChangeState(new Move(log, "walk", Vector2.UnitX));
                machine.AddGlobalState(drift);
                // Walk moves x and drift moves y by 0.5 each: (0.5, 0.5).
                machine.Update(0.5f);
                // Walk exits and rest enters.
                machine.ChangeState(new Move(log, "rest", Vector2.Zero));
                drift.Remove = true;
                // Rest does not move; drift still moves y to 1.0 and then leaves, logging its
                // exit.
                machine.Update(0.5f);
                machine.Update(0.5f);
                machine.Enabled = false;
                // Disabled, the machine moves nothing, and the position stays at (0.5, 1).
                machine.Update(0.5f);

                // Walked half a second; drifted until removed after its second update, when it exits; nothing while disabled.
                Assert.Equal(new Vector2(0.5f, 1f), owner.Position);
                Assert.Equal(new[] { "enter walk", "enter drift", "exit walk", "enter rest", "exit drift" }, log);
                return true;
            }));
        }

        /// <summary>
        /// A state that logs its enter and exit and moves its owner by velocity times deltaTime on
        /// each update.
        /// </summary>
        private sealed class Move : State<TransformObject>
        {
            private readonly List<string> m_log;
            private readonly string m_name;
            private readonly Vector2 m_velocity;

            public Move(List<string> log, string name, Vector2 velocity)
            {
                m_log = log;
                m_name = name;
                m_velocity = velocity;
            }

            public override void Enter(TransformObject caller)
            {
                m_log.Add("enter " + m_name);
            }

            public override void Update(TransformObject caller, float deltaTime)
            {
                caller.Translate(m_velocity * deltaTime);
            }

            public override void Exit(TransformObject caller)
            {
                m_log.Add("exit " + m_name);
            }
        }

        #endregion

        #region Physics scene

        [Fact]
        public void PhysicsSceneSimulatesTheBodiesOfItsObjectsAndAnExplosionPushesThoseInRange()
        {
            Assert.Equal(0, Run(() =>
            {
                // Zero gravity, so the crates move only when pushed.
                PhysicsScene scene = new PhysicsScene(Vector2.Zero);
                Manager.Scene.LoadedScenes.Add(scene.Name, scene);
                Manager.Scene.SetActiveScene(scene.Name);
                TransformObject near = Crate(scene, new Vector2(0.5f, 0));
                TransformObject far = Crate(scene, new Vector2(3, 0));
                // The geom added in Crate is in the simulator once the crate is in the scene.
                Geom geom = near.GetPhysicsGeom(0);
                Assert.Contains(geom, scene.PhysicsSimulator.GeomList);
                Manager.Scene.Update(Manager.GameTime);

                scene.ApplyExplosion(Vector2.Zero, 1, 2);
                // Ten updates of 0.1 s elapsed time each make one simulated second.
                for (int i = 0; i < 10; i++)
                {
                    Manager.Scene.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1)));
                }

                // Pushed away by force * (1 - distance^2 / range^2) for a second; the crate out of range stays.
                Assert.Equal(2f, near.Position.X, 3);
                Assert.Equal(new Vector2(3, 0), far.Position);

                // Taken out of the scene, its body and geom leave the simulation.
                near.RemoveFromParent();
                Assert.DoesNotContain(geom, scene.PhysicsSimulator.GeomList);
                Manager.Scene.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1)));
                Assert.Equal(2f, near.Position.X, 3);

                // Saved, it is where its body took it.
                StringWriter text = new StringWriter();
                using (XmlWriter writer = XmlWriter.Create(text))
                {
                    near.Save(writer, true);
                }
                XmlDocument saved = new XmlDocument();
                saved.LoadXml(text.ToString());
                // Parsed with the invariant culture, as the attribute is written with a dot as its
                // decimal separator.
                Assert.Equal(2f, float.Parse(saved.DocumentElement.GetAttribute("X"), CultureInfo.InvariantCulture), 3);

                // Translated, the body moves; its body taken away, the object stays where it was.
                far.Translate(Vector2.UnitX);
                Assert.Equal(new Vector2(4, 0), far.Position);
                // With the body set to null, the object's position stays where it was.
                far.PhysicsBody = null;
                Assert.Equal(new Vector2(4, 0), far.Position);
                return true;
            }));
        }

        private static TransformObject Crate(PhysicsScene scene, Vector2 position)
        {
            // A plain body with a geom on it, added under the scene root after both are set.
            TransformObject crate = new TransformObject { Position = position, PhysicsBody = new Body() };
            crate.AddPhysicsGeom(new Geom(crate.PhysicsBody, null));
            scene.Root.AddChild(crate);
            return crate;
        }

        #endregion

        #region Session

        [Fact]
        public void SessionSendsAFileWholeToAnotherGamerAndStartsItsTimerByPackets()
        {
            string source = Path.Combine(Data, "TileScene.xml");
            string folder = Path.Combine(Path.GetTempPath(), "EngineDownload" + Guid.NewGuid().ToString("N"));
            // A fresh folder for the received file, deleted with its contents at the end.
            Directory.CreateDirectory(folder);
            LocalNetworkGamer host = null, guest = null;
            Assert.Equal(0, Run(() =>
            {
                Guide.ShowSignIn(2, false);
                // Both gamers of the session are local, so one machine acts as both host and
                // guest.
                Manager.Session.Create(new List<SignedInGamer> { Gamer.SignedInGamers[PlayerIndex.One], Gamer.SignedInGamers[PlayerIndex.Two] });
                host = Manager.Session.NetworkSession.LocalGamers[0];
                guest = Manager.Session.NetworkSession.LocalGamers[1];
                // The download with id 1 is registered before the upload with the same id starts.
                Manager.Session.WaitForFile(1, host, folder);
                Manager.Session.SendFile(1, host, guest, source, "Received.xml");
                return true;
            }, () =>
            {
                // Each frame the session sends the next part of the upload, and the guest's
                // packets are handed to it, until the download is done.
                Manager.Session.Update();
                Receive(guest);
                return Manager.Session.IsFileDownloadDone(1);
            }, () =>
            {
                Assert.True(Manager.Session.IsFileUploadDone(1));
                // The received copy must match the source byte for byte.
                Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(folder, "Received.xml")));

                // The guest answers the host's timer start; the host's answer adjusts the guest's timer, which then runs.
                Manager.Session.ClearTimer();
                // Only the packet type byte is sent, from host to guest.
                host.SendData(Manager.Session.GetPacketWriter((byte)PacketType.TimerStart), SendDataOptions.Reliable, guest);
                Receive(guest);
                // The guest's reply is still in the host's queue, so the timer has not started
                // yet.
                Assert.False(Manager.Session.IsTimerStarted);
                Receive(host);
                Assert.True(Manager.Session.IsTimerStarted);
                return true;
            }, () => Manager.Session.GetTimeElapsed() > 0, () =>
            {
                // The finished upload, once the session has let it go, is still done.
                Manager.Session.Update();
                Assert.True(Manager.Session.IsFileUploadDone(1));
                return true;
            }));
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Hands the packets the gamer received to the session, as the network screens do.
        /// </summary>
        private static void Receive(LocalNetworkGamer gamer)
        {
            // Drains every packet queued for the gamer; the first byte of each is its packet type,
            // read before the rest goes to ParsePacket.
            while (gamer.IsDataAvailable)
            {
                PacketReader reader = Manager.Session.GetPacketReader();
                NetworkGamer sender;
                gamer.ReceiveData(reader, out sender);
                Manager.Session.ParsePacket(sender, reader.ReadByte(), reader);
            }
        }

        #endregion

        #region Helpers

        private static SpriteObject Prop(Vector2 size, Vector2 position, float depth)
        {
            // The animation is started, so the prop is drawn with its BASE animation.
            SpriteObject prop = new SpriteObject { Sprite = Manager.Sprite.GetSpriteCopy("Prop"), Size = size, Position = position, Depth = depth };
            prop.Sprite.ChangeAnimation("BASE", true);
            return prop;
        }

        /// <summary>
        /// A model of one square, 0.2 wide, facing the camera from both sides.
        /// </summary>
        private static Model Quad(GraphicsDevice device)
        {
            VertexBuffer vertices = new VertexBuffer(device, typeof(VertexPositionNormalTexture), 4, BufferUsage.None);
            // Four corners at plus or minus 0.1 in x and y, all with the normal facing +Z.
            vertices.SetData(new[] { new VertexPositionNormalTexture(new Vector3(-0.1f, -0.1f, 0), Vector3.UnitZ, Vector2.Zero), new VertexPositionNormalTexture(new Vector3(0.1f, -0.1f, 0), Vector3.UnitZ, Vector2.Zero), new VertexPositionNormalTexture(new Vector3(-0.1f, 0.1f, 0), Vector3.UnitZ, Vector2.Zero), new VertexPositionNormalTexture(new Vector3(0.1f, 0.1f, 0), Vector3.UnitZ, Vector2.Zero) });
            IndexBuffer indices = new IndexBuffer(device, IndexElementSize.SixteenBits, 12, BufferUsage.None);
            // Twelve indices make four triangles: the front pair, (0, 1, 2) and (2, 1, 3), then
            // the same corners in the opposite winding, so one pair faces the camera whichever way
            // culling runs.
            indices.SetData(new short[] { 0, 1, 2, 2, 1, 3, 0, 2, 1, 2, 3, 1 });
            // PrimitiveCount 4 matches the twelve indices, three per triangle.
            ModelMeshPart part = new ModelMeshPart { VertexBuffer = vertices, IndexBuffer = indices, NumVertices = 4, PrimitiveCount = 4 };
            ModelMesh mesh = new ModelMesh(device, new List<ModelMeshPart> { part });
            part.Effect = new BasicEffect(device);
            ModelBone bone = new ModelBone { Transform = Matrix.Identity };
            mesh.ParentBone = bone;
            Model model = new Model(device, new List<ModelBone> { bone }, new List<ModelMesh> { mesh });
            // The single bone, with an identity transform, is both the mesh's parent and the
            // model's root.
            model.Root = bone;
            return model;
        }

        private static void AddLight(Scene scene, LightSource light, Vector2 position)
        {
            light.Position = position;
            scene.Root.AddChild(light);
            // The light is added both to the scene and to the manager's ActiveLights list.
            Manager.Graphic.ActiveLights.Add(light);
        }

        /// <summary>
        /// Draws the active scene as a screen does (light map first, then the draw list) into a frame; saves it as png in the test folder.
        /// </summary>
        private static Color[] Render(string png)
        {
            GraphicsDevice device = Manager.Graphic.GraphicsDevice;
            Viewport viewport = Manager.Camera.ActiveCamera.Viewport;
            // A Depth24 buffer, so models are depth tested against each other.
            using (RenderTarget2D frame = new RenderTarget2D(device, viewport.Width, viewport.Height, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                // The light map is built before the frame target is bound.
                Manager.Graphic.CreateLightMap();
                device.SetRenderTarget(frame);
                device.Clear(Color.Black);
                Manager.Graphic.Draw();
                device.SetRenderTarget(null);
                Color[] pixels = new Color[viewport.Width * viewport.Height];
                frame.GetData(pixels);
                // The png is written to the test output folder, next to the assembly.
                using (FileStream stream = File.Create(Path.Combine(AppContext.BaseDirectory, png)))
                {
                    frame.SaveAsPng(stream, viewport.Width, viewport.Height);
                }
                return pixels;
            }
        }

        private static Color Pixel(Color[] pixels, float x, float y)
        {
            Viewport viewport = Manager.Camera.ActiveCamera.Viewport;
            // Both axes are scaled by the viewport height around the centre. In a 640 by 360
            // viewport, (0.4, 0) gives row 0 * 360 + 180 = 180 and column 0.4 * 360 + 320 = 464,
            // so the index is 180 * 640 + 464 = 115,664.
            return pixels[(int)(viewport.Height * y + viewport.Height / 2) * viewport.Width + (int)(viewport.Height * x + viewport.Width / 2)];
        }

        #endregion

        #region Engine game

        /// <summary>
        /// Runs a Game that starts the managers as Game1 does and loads the game's sprites, tiles and particles;
        /// each step runs on the game thread, once a frame, until it returns true. Returns the steps left when time ran out.
        /// The game is not disposed: MonoGame cannot dispose one game's GL context and start another in the same process.
        /// </summary>
        private static int Run(params Func<bool>[] steps)
        {
            EngineGame game = new EngineGame(steps);
            game.Run();
            // Count of steps that never returned true; 0 means every step finished.
            return game.Steps.Count;
        }

        private sealed class EngineGame : Game
        {
            public readonly Queue<Func<bool>> Steps;
            /// <summary>
            /// A wall-clock limit fixed when the game is built, 60 seconds later; past it Update
            /// exits with steps still queued.
            /// </summary>
            private readonly DateTime m_end = DateTime.Now.AddSeconds(60);

            public EngineGame(Func<bool>[] steps)
            {
                // The manager registers itself with the game when it is built, so the object needs
                // no field.
                new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 640, PreferredBackBufferHeight = 360 };
                Content.RootDirectory = "Content";
                Steps = new Queue<Func<bool>>(steps);
            }

            protected override void Initialize()
            {
                // base.Initialize runs before Manager.Initialize.
                base.Initialize();
                Manager.Initialize(this);
                // One manager update with an empty GameTime runs before the sprite, tile and
                // particle files are loaded.
                Manager.Update(new GameTime());
                Manager.Sprite.LoadSpriteSheetFromXML("XML/Sprites", true);
                Manager.Tile.LoadTilesFromXML("XML/Tiles");
                Manager.Particle.LoadParticleSystemsFromXML("XML/Particles");
            }

            protected override void Update(GameTime gameTime)
            {
                // The managers update before the steps run, so each step sees this frame's state.
                Manager.Update(gameTime);
                // Several steps can finish in one frame; the first step that returns false stays
                // at the head of the queue and is called again next frame.
                while (Steps.Count > 0 && Steps.Peek()())
                {
                    Steps.Dequeue();
                }
                // The game exits once all steps are done or the time limit has passed.
                if (Steps.Count == 0 || DateTime.Now > m_end)
                {
                    Exit();
                }
            }
        }

        #endregion
    }
}
