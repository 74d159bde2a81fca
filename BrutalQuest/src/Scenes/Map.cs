/*
 * A level scene is built from XML. The constructor gathers start positions, finds the tile map and
 * cuts the spawners down to one randomly chosen round. CreateObject turns element names into game
 * objects and records spawners and spawn pads as they are built. Update runs spawners whose
 * trigger id is zero or matches ActiveSpawnerId. Explosion applies damage that falls off with
 * distance to nearby Living objects and adds an effect and a sound. Lamp pairs poll the public
 * DependentPairs and DependentTriggered collections, and Dispose clears them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Objects;
using XNaN.Objects.Collision;
using XNaN.Objects.Particles;
using XNaN.Objects.Sound;
using XNaN.Scenes;
using BrutalQuest.Objects;
using BrutalQuest.Objects.Enemies;
using BrutalQuest.Objects.Interactive;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Scenes
{
    public class Map : Scene
    {
        /// <summary>
        /// Attributes
        /// </summary>		
        private TileMap m_tileMap;

        /// <summary>
        /// A spawner with a nonzero TriggerId runs only while this value equals its id; the value
        /// is set through ActiveSpawnerId.
        /// </summary>
        private int m_activeSpawnerId;

        /// <summary>
        /// Maps a pair id to its button; LampPair counts an id as armed only when the key exists
        /// and the value is non-null.
        /// </summary>
        public Dictionary<int, DependentButton> DependentPairs = new Dictionary<int,DependentButton>();

        /// <summary>
        /// Ids of pairs that have triggered. LampPair only checks membership, so a duplicate entry
        /// changes nothing.
        /// </summary>
        public List<int> DependentTriggered = new List<int>();

        public Dictionary<int, List<Spawner>> ConnectedSpawners = new Dictionary<int, List<Spawner>>();

        /// <summary>
        /// Filled from StartPositions elements and drained by GetStartPosition, so each entry is
        /// handed out at most once.
        /// </summary>
        private List<Vector2> m_startPositions = new List<Vector2>();

        /// <summary>
        /// Only spawners left in this list are updated; the constructor may remove those belonging
        /// to rounds that were not picked.
        /// </summary>
        private List<Spawner> m_spawners = new List<Spawner>();

        /// <summary>
        /// Each pad built through CreateObject is added here as well as returned for the scene
        /// tree.
        /// </summary>
        private List<SpawnPad> m_spawnPads = new List<SpawnPad>();

        public List<Character> Characters = new List<Character>();
        /// <summary>
        /// Properties
        /// </summary>		
        public TileMap TileMap
        {
            get {
                return m_tileMap;
            }
            set {
                m_tileMap = value;
            }
        }

        public List<Vector2> StartPositions
        {
            get
            {
                return m_startPositions;
            }
            set
            {
                m_startPositions = value;
            }
        }

        public int ActiveSpawnerId
        {
            get
            {
                return m_activeSpawnerId;
            }
            set
            {
                m_activeSpawnerId = value;
            }
        }

        public List<SpawnPad> SpawnPads
        {
            get
            {
                return m_spawnPads;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public Map(XmlNode node)
			: base(node)
        {
            // Only element children named StartPositions are read; several such elements all add
            // to the same list.
            foreach (XmlNode childNode in node.ChildNodes) {
				if (childNode.NodeType == XmlNodeType.Element && childNode.Name == "StartPositions") {
					FetchStartPositions(childNode);
				}
			}

            // A direct cast, so a Tiles node of another type throws InvalidCastException.
            m_tileMap = (TileMap) Root.TraverseNode("Tiles");

            // The spawner list is read here, so it must already have been filled through
            // CreateObject while the base constructor loaded the XML.
            int maxRounds = 0;
            foreach (Spawner s in m_spawners)
            {
                if (s.Round > maxRounds)
                    maxRounds = s.Round;
            }

            // With rounds 0, 1 and 3 present, maxRounds is 3 and Next(1, 4) picks 1, 2 or 3,
            // because the upper bound is exclusive. Picking 2 leaves only the round-0 spawners.
            // When maxRounds is 0 or 1, nothing is removed.
            if (maxRounds > 1)
            {
                Random rnd = new Random();
                int selectedRound = rnd.Next(1, maxRounds + 1);
                // The index moves forward only when nothing is removed, because RemoveAt shifts
                // the next spawner into slot i. Round-0 spawners survive every selection.
                for (int i = 0; i < m_spawners.Count; )
                {
                    if (m_spawners[i].Round != selectedRound && m_spawners[i].Round != 0)
                    {
                        m_spawners.RemoveAt(i);
                    }
                    else
                        i++;
                }
            }
        }

        /// <summary>
        /// Each Position element becomes one entry. A missing X or Y stays 0, invariant culture
        /// makes "2.5" parse the same under any system locale, and a non-numeric value throws
        /// FormatException.
        /// </summary>
        private void FetchStartPositions(XmlNode node) {
			foreach (XmlNode childNode in node.ChildNodes) {
				if (childNode.NodeType == XmlNodeType.Element && childNode.Name == "Position") {
					Vector2 position = Vector2.Zero;
					foreach (XmlAttribute attribute in childNode.Attributes) {
						switch (attribute.Name) {
							case "X":
								position.X = Convert.ToSingle(attribute.Value, System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "Y":
								position.Y = Convert.ToSingle(attribute.Value, System.Globalization.CultureInfo.InvariantCulture);
								break;
						}
					}
					m_startPositions.Add(position);
				}
			}
		}

        /// <summary>
        /// A Spawner is recorded, then breaks out of the switch and reaches base.CreateObject like
        /// an unknown name. A SpawnPad is both recorded and returned. Every other listed name
        /// returns its new object directly.
        /// </summary>
        public override ContainerObject CreateObject(string name, XmlNode node)
		{
            switch (name)
            {
                case "Spawner":
                    m_spawners.Add(new Spawner(node, this));
                    break;
                case "Exit":
                    return new Exit(node);
                case "Door":
                    return new Door(node);
                case "Button":
                    return new Button(node);
                case "DependentButton":
                    return new DependentButton(node);
                case "Item":
                    return new Item(node);
                case "Trigger":
                    return new CollisionTrigger(node);
                case "SpawnPad":
                    SpawnPad sp = new SpawnPad(node);
                    m_spawnPads.Add(sp);
                    return sp;
                case "Teleport":
                    return new Teleport(node);
                case "AmmoUzi25":
                    return new BrutalQuest.Objects.PickUps.AmmoUzi25(node);
                case "AmmoUzi100":
                    return new BrutalQuest.Objects.PickUps.AmmoUzi100(node);
                case "AmmoShotgun8":
                    return new BrutalQuest.Objects.PickUps.AmmoShotgun8(node);
                case "AmmoShotgun25":
                    return new BrutalQuest.Objects.PickUps.AmmoShotgun25(node);
                case "AmmoGatlingGun100":
                    return new BrutalQuest.Objects.PickUps.AmmoGatlingGun100(node);
                case "AmmoGatlingGun250":
                    return new BrutalQuest.Objects.PickUps.AmmoGatlingGun250(node);
                case "AmmoTeslaRifle200":
                    return new BrutalQuest.Objects.PickUps.AmmoTeslaRifle200(node);
                case "AmmoTeslaRifle50":
                    return new BrutalQuest.Objects.PickUps.AmmoTeslaRifle50(node);
                case "AmmoRailgun15":
                    return new BrutalQuest.Objects.PickUps.AmmoRailgun15(node);
                case "AmmoRailgun5":
                    return new BrutalQuest.Objects.PickUps.AmmoRailgun5(node);
                case "AmmoPlasmaGun150":
                    return new BrutalQuest.Objects.PickUps.AmmoPlasmaGun150(node);
                case "AmmoPlasmaGun50":
                    return new BrutalQuest.Objects.PickUps.AmmoPlasmaGun50(node);
                case "AmmoRocketLauncher5":
                    return new BrutalQuest.Objects.PickUps.AmmoRocketLauncher5(node);
                case "AmmoRocketLauncher15":
                    return new BrutalQuest.Objects.PickUps.AmmoRocketLauncher15(node);
                case "Health25":
                    return new BrutalQuest.Objects.PickUps.Health25(node);
                case "Health50":
                    return new BrutalQuest.Objects.PickUps.Health50(node);
                case "GatlingGunPickup":
                    return new BrutalQuest.Objects.PickUps.GatlingGun(node);
                case "ShotgunPickup":
                    return new BrutalQuest.Objects.PickUps.Shotgun(node);
                case "TeslaRiflePickup":
                    return new BrutalQuest.Objects.PickUps.TeslaRifle(node);
                case "RailgunPickup":
                    return new BrutalQuest.Objects.PickUps.Railgun(node);
                case "PlasmaGunPickup":
                    return new BrutalQuest.Objects.PickUps.PlasmaGun(node);
                case "RocketLauncherPickup":
                    return new BrutalQuest.Objects.PickUps.RocketLauncher(node);
                case "Prop":
                    return new BrutalQuest.Objects.Prop(node);
                case "ExplodableProp":
                    return new BrutalQuest.Objects.ExplodableProp(node);
            }
            
			return base.CreateObject(name, node);
		}

        /// <summary>
        /// Returns Vector2.Zero once the list is empty, so with two start positions a third caller
        /// gets the origin. The chosen entry is removed, which gives each caller a different spot.
        /// </summary>
        public Vector2 GetStartPosition()
        {
            if (m_startPositions.Count == 0)
            {
                return Vector2.Zero;
            }

            Random rnd = new Random();
            int rn = rnd.Next(0, m_startPositions.Count);
            Vector2 pos = m_startPositions[rn];
            m_startPositions.RemoveAt(rn);
            return pos;
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            // Update the spawners
            for (int i = 0; i < m_spawners.Count; i++)
            {
                // TriggerId 0 means always active. With ActiveSpawnerId set to 2, spawners with
                // ids 0 and 2 run and one with id 1 waits. Finished spawners stay in the list but
                // are skipped.
                if (m_spawners[i].TriggerId == 0 || m_spawners[i].TriggerId == m_activeSpawnerId)
                {
                    if (!m_spawners[i].Finished)
                    {
                        m_spawners[i].Update(deltaTime);
                    }
                }
            }
        }

        /// <summary>
        /// Squared distance is compared with squared range, which avoids a square root. With a
        /// range of 4 and a target 2 units away, damagescale is 1 - 4/16 = 0.75, so 100 damage
        /// becomes 75.
        /// </summary>
        public void Explosion(Vector2 position, float range, string particleSystem, int damage, BrutalQuest.Objects.Living byWho)
        {
            List<RayCollisionResult> characters;
            Manager.Collision.CheckClose(ref position, range, out characters);

            for (int i = 0; i < characters.Count; i++)
            {
                if (characters[i].Object is Living)
                {
                    float distanceSq = (((TransformObject)characters[i].Object).GlobalPosition - position).LengthSquared();
                    float damagescale = 1f - (distanceSq / (range * range));
                    // Objects at or beyond the range get a scale of zero or less and take no
                    // damage, even if CheckClose returned them.
                    if (damagescale > 0)
                    {
                        // A Character hit by a blast from anything other than an Enemy, including
                        // a null byWho, takes a tenth: 100 × 0.75 × 0.1 = 7.5, which the int cast
                        // truncates to 7.
                        if (characters[i].Object is Character && !(byWho is Enemy))
                        {
                            ((Living)characters[i].Object).Hit((int)(damage * damagescale * 0.1f), byWho, null);
                        }
                        else
                        {
                            ((Living)characters[i].Object).Hit((int)(damage * damagescale), byWho, null);
                        }
                    }
                }
            }

            // Add particles
            ParticleSystem ps = Manager.Particle.GetParticleSystemCopy(particleSystem);
            // The effect is placed at the blast centre and removes itself once it has finished.
            ps.Position = position;
            ps.ParticleDepth = 0;
            ps.RemoveWhenDone = true;
            ps.Start();
            Root.AddChild(ps);

            // Each explosion gets its own emitter, placed at the blast centre and removed when
            // done.
            SoundEmitter emitter = new SoundEmitter("Main", "Explosion", true);
            emitter.Position = position;
            emitter.RemoveWhenDone = true;
            Root.AddChild(emitter);
            emitter.SelfStart = true;
            emitter.AutoDistance = true;
            emitter.PlayingAverage = false;
        }

        public override void Dispose()
        {
            // These public collections are shared with objects in the scene, so they are emptied
            // before the base disposal runs.
            DependentTriggered.Clear();
            DependentPairs.Clear();
            base.Dispose();
        }
    }
}
