/*
 * Manages particle resources for the engine. On construction it loads a 64x64 particle sheet,
 * defines eighteen single-cell sprites on it, and keeps a copy of each for lookup by name.
 * Particle system templates are read from XML, either one document per call or via a list
 * document, and are stored by name and handed out as new instances. CreateParticle reuses a pooled
 * particle object when a free one of the right depth exists, and otherwise creates and pools a new
 * one; DisposePool releases the whole pool. Pooled particles live in Manager.Objects and are
 * tracked here only by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XNaN.Graphics;
using System.Xml;

namespace XNaN.Managers
{
    public class Particle
    {
        /// <summary>
        /// Filled once in the constructor with one entry per particle sprite name, each obtained
        /// from Manager.Sprite.GetSpriteCopy.
        /// </summary>
        public Dictionary<string, XNaN.Graphics.Sprite> ParticleSprites
        {
            get { return m_particleSprites; }
        }

        private Dictionary<string, XNaN.Graphics.Sprite> m_particleSprites = new Dictionary<string, XNaN.Graphics.Sprite>();
        /// <summary>
        /// Particle system templates keyed by the name given when loading; callers get new
        /// instances built from them rather than the templates themselves.
        /// </summary>
        private Dictionary<string, XNaN.Objects.Particles.ParticleSystem> m_loadedParticleSystems = new Dictionary<string, XNaN.Objects.Particles.ParticleSystem>();

        /// <summary>
        /// Ids in Manager.Objects of every particle created by CreateParticle; CreateParticle casts
        /// each entry's object to a Particle.
        /// </summary>
        private List<int> m_particlePool = new List<int>();

        public Particle()
        {
            // The sheet must be registered before the sprites below, which name it as their
            // animation sheet; each cell is 64 by 64 pixels.
            Manager.Sprite.LoadSpriteSheetEngine("Particles", "Graphic/Particles/ParticleSheet", 64, 64, false);

            XNaN.Graphics.Sprite tempSprite;

            tempSprite = new XNaN.Graphics.Sprite("Particle_Amoeba");
            // The new animation is not stored here; the Animations["BASE"] lookups that follow
            // rely on it being reachable from the sprite once constructed.
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            // Across the eighteen sprites, the X and Y values run over columns 0 to 5 and rows 0
            // to 2, one pair per sprite.
            tempSprite.Animations["BASE"].X = 0;
            tempSprite.Animations["BASE"].Y = 0;
            // Registered under the same name it was constructed with, which is the key
            // GetSpriteCopy uses below.
            Manager.Sprite.Sprites.Add("Particle_Amoeba", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_CartoonCloud");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 1;
            tempSprite.Animations["BASE"].Y = 0;
            Manager.Sprite.Sprites.Add("Particle_CartoonCloud", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_Cloud");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 2;
            tempSprite.Animations["BASE"].Y = 0;
            Manager.Sprite.Sprites.Add("Particle_Cloud", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_Crescent");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 3;
            tempSprite.Animations["BASE"].Y = 0;
            Manager.Sprite.Sprites.Add("Particle_Crescent", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_CrispNSimple");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 4;
            tempSprite.Animations["BASE"].Y = 0;
            Manager.Sprite.Sprites.Add("Particle_CrispNSimple", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_Donut");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 5;
            tempSprite.Animations["BASE"].Y = 0;
            Manager.Sprite.Sprites.Add("Particle_Donut", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_Dot");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 0;
            tempSprite.Animations["BASE"].Y = 1;
            Manager.Sprite.Sprites.Add("Particle_Dot", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_DotBright");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 1;
            tempSprite.Animations["BASE"].Y = 1;
            Manager.Sprite.Sprites.Add("Particle_DotBright", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_FadeDot");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 2;
            tempSprite.Animations["BASE"].Y = 1;
            Manager.Sprite.Sprites.Add("Particle_FadeDot", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_Nebula");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 3;
            tempSprite.Animations["BASE"].Y = 1;
            Manager.Sprite.Sprites.Add("Particle_Nebula", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_NebuStar");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 4;
            tempSprite.Animations["BASE"].Y = 1;
            Manager.Sprite.Sprites.Add("Particle_NebuStar", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_Nova");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 5;
            tempSprite.Animations["BASE"].Y = 1;
            Manager.Sprite.Sprites.Add("Particle_Nova", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_Ring");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 0;
            tempSprite.Animations["BASE"].Y = 2;
            Manager.Sprite.Sprites.Add("Particle_Ring", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_Smoke");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 1;
            tempSprite.Animations["BASE"].Y = 2;
            Manager.Sprite.Sprites.Add("Particle_Smoke", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_Square");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 2;
            tempSprite.Animations["BASE"].Y = 2;
            Manager.Sprite.Sprites.Add("Particle_Square", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_Star");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 3;
            tempSprite.Animations["BASE"].Y = 2;
            Manager.Sprite.Sprites.Add("Particle_Star", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_Swirly");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 4;
            tempSprite.Animations["BASE"].Y = 2;
            Manager.Sprite.Sprites.Add("Particle_Swirly", tempSprite);

            tempSprite = new XNaN.Graphics.Sprite("Particle_Twinkles");
            new SpriteAnimation(tempSprite, "BASE");
            tempSprite.Animations["BASE"].Sheet = "Particles";
            tempSprite.Animations["BASE"].X = 5;
            tempSprite.Animations["BASE"].Y = 2;
            Manager.Sprite.Sprites.Add("Particle_Twinkles", tempSprite);

            // Runs only after all eighteen registrations, since each copy is fetched from
            // Manager.Sprite by name.
            m_particleSprites.Add("Particle_Dot", Manager.Sprite.GetSpriteCopy("Particle_Dot"));
            m_particleSprites.Add("Particle_FadeDot", Manager.Sprite.GetSpriteCopy("Particle_FadeDot"));
            m_particleSprites.Add("Particle_Smoke", Manager.Sprite.GetSpriteCopy("Particle_Smoke"));
            m_particleSprites.Add("Particle_Donut", Manager.Sprite.GetSpriteCopy("Particle_Donut"));

            m_particleSprites.Add("Particle_Square", Manager.Sprite.GetSpriteCopy("Particle_Square"));
            m_particleSprites.Add("Particle_Amoeba", Manager.Sprite.GetSpriteCopy("Particle_Amoeba"));
            m_particleSprites.Add("Particle_Cloud", Manager.Sprite.GetSpriteCopy("Particle_Cloud"));
            m_particleSprites.Add("Particle_Crescent", Manager.Sprite.GetSpriteCopy("Particle_Crescent"));

            m_particleSprites.Add("Particle_CrispNSimple", Manager.Sprite.GetSpriteCopy("Particle_CrispNSimple"));
            m_particleSprites.Add("Particle_DotBright", Manager.Sprite.GetSpriteCopy("Particle_DotBright"));
            m_particleSprites.Add("Particle_Nebula", Manager.Sprite.GetSpriteCopy("Particle_Nebula"));
            m_particleSprites.Add("Particle_NebuStar", Manager.Sprite.GetSpriteCopy("Particle_NebuStar"));
            
            m_particleSprites.Add("Particle_Nova", Manager.Sprite.GetSpriteCopy("Particle_Nova"));
            m_particleSprites.Add("Particle_Ring", Manager.Sprite.GetSpriteCopy("Particle_Ring"));
            m_particleSprites.Add("Particle_Star", Manager.Sprite.GetSpriteCopy("Particle_Star"));
            m_particleSprites.Add("Particle_Swirly", Manager.Sprite.GetSpriteCopy("Particle_Swirly"));

            m_particleSprites.Add("Particle_Twinkles", Manager.Sprite.GetSpriteCopy("Particle_Twinkles"));
            m_particleSprites.Add("Particle_CartoonCloud", Manager.Sprite.GetSpriteCopy("Particle_CartoonCloud"));
        }

        /// <summary>
        /// Loads an engine defined particle template from an xml file.  If you load from
        /// content, do not include the file extension.
        /// </summary>
        /// <param name="path"></param>
        public void LoadParticleSystem(string name, string path, bool fromContent)
        {
            XmlDocument xmlDoc = new XmlDocument();

            // Content loading brings the XML in as a string, hence LoadXml and no file extension;
            // otherwise path is a file path read directly.
            if (fromContent)
                xmlDoc.LoadXml(Manager.Content.Game.Load<string>(path));
            else
                xmlDoc.Load(path);

            // Only a top-level element named ParticleSystem is used. Since an XML document has one
            // root element, each call adds at most one template, and a file with another root adds
            // nothing.
            foreach (XmlNode node in xmlDoc.ChildNodes)
            {
                switch (node.Name)
                {
                    case "ParticleSystem":
                        {
                            // Dictionary.Add throws ArgumentException if the name is already
                            // loaded, so each name can be loaded only once.
                            m_loadedParticleSystems.Add(name, new XNaN.Objects.Particles.ParticleSystem(node));
                            break;
                        }
                }
            }
        }

        public XNaN.Objects.Particles.ParticleSystem GetParticleSystemCopy(string name)
        {
            // Throws KeyNotFoundException for a name that was not loaded; the result is a new
            // ParticleSystem built from the template, so the stored template itself is not handed
            // out.
            return new XNaN.Objects.Particles.ParticleSystem(m_loadedParticleSystems[name]);
        }

        public Dictionary<string, XNaN.Objects.Particles.ParticleSystem> GetLoadedParticleSystemListCopy()
        {
            // Returns a new dictionary with the same entries; adding or removing keys in it leaves
            // the loaded set unchanged.
            return new Dictionary<string, XNaN.Objects.Particles.ParticleSystem>(m_loadedParticleSystems);
        }

        /// <summary>
        /// Creates a level node defined particle using the original emitter and system it was created
        /// from to reapply any constant accelerations and the correct recreation of this particle instead
        /// of using a copy constructor to create this instance which could negitively effect performance.
        /// </summary>
        /// <param name="emitter"></param>
        /// <param name="system"></param>
        /// <returns></returns>
        public XNaN.Objects.Particles.Particle CreateParticle(XNaN.Objects.Particles.ParticleEmitter emitter, XNaN.Objects.Particles.ParticleSystem system, float deltaTime)
        {
            XNaN.Objects.Particles.Particle particle = null;

            for (int I = m_particlePool.Count, i = 0; i < I; i++)
            {
                if (Manager.Objects[m_particlePool[i]].IsChild == false
                    && ((XNaN.Objects.Particles.Particle)(Manager.Objects[m_particlePool[i]])).Depth == system.ParticleDepth)
                {
                    particle = ((XNaN.Objects.Particles.Particle)Manager.Objects[m_particlePool[i]]);
                    // Recreate re-initialises the found object from the emitter and system instead
                    // of allocating a new one; the first match wins.
                    particle.Recreate(emitter, system, deltaTime);
                    break;
                }
            }

            // With no reusable object, a new Particle is created and its Id joins the pool, so the
            // pool only grows until DisposePool. With three pooled particles all still children, a
            // fourth call creates a fourth.
            if (particle == null)
            {
                particle = new XNaN.Objects.Particles.Particle(emitter, system, deltaTime);
                m_particlePool.Add(particle.Id);
            }

            return particle;
        }

        /// <summary>
        /// If your application is one that garbage collection could cause lag, call this once
        /// before transitioning to a scene with few changes to your scene.
        /// </summary>
        public void DisposePool()
        {
            // Disposes every pooled object, whether or not it is still a child, then forgets the
            // ids, so later CreateParticle calls start allocating again.
            for (int i = 0; i < m_particlePool.Count; i++)
                Manager.Objects[m_particlePool[i]].Dispose();

            m_particlePool.Clear();
        }

        /// <summary>
        /// Loads an xml document from the content path containing a list of engine loaded 
        /// particle systems.  Please do not include extension.
        /// </summary>
        /// <param name="contentPath"></param>
        public void LoadParticleSystemsFromXML(string contentPath)
        {
            XmlDocument xmlDoc = new XmlDocument();

            // The list itself is always loaded through the content manager as a string; each
            // listed system's own FromContent decides how its file is read.
            xmlDoc.LoadXml(Manager.Content.Game.Load<string>(contentPath));

            foreach (XmlNode subNode in xmlDoc.ChildNodes)
            {
                // Expects a root ParticleSystems element whose System children carry Name, Path
                // and an optional FromContent attribute, e.g. <System Name="Smoke"
                // Path="Particles/Smoke" />; other elements and attributes are ignored.
                if (subNode.Name == "ParticleSystems")
                {
                    foreach (XmlNode node in subNode)
                    {
                        if (node.Name == "System")
                        {
                            string name = "";
                            string path = "";
                            // FromContent defaults to true when the attribute is absent;
                            // bool.Parse throws on values other than true or false.
                            bool fromContent = true;

                            foreach (XmlAttribute attribute in node.Attributes)
                            {
                                switch (attribute.Name)
                                {
                                    case "Name": name = attribute.Value; break;
                                    case "Path": path = attribute.Value; break;
                                    case "FromContent": fromContent = bool.Parse(attribute.Value); break;
                                }
                            }

                            // Loads each entry immediately, so a duplicate Name or an unreadable
                            // path stops the rest of the list with the exception from
                            // LoadParticleSystem.
                            LoadParticleSystem(name, path, fromContent);
                        }
                    }
                }
            }
        }
    }
}
