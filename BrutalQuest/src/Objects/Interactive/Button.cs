/*
 * A button configured from XML attributes that reacts when a character comes near. On can set the
 * map's active spawner and then calls Trigger on one target or a comma-separated list of targets,
 * found by path from the scene root. Off plays the release cue and returns the sprite to frame 0.
 * Trigger, when called by another object, plays the push cue and moves the sprite to frame 1 if it
 * is unpressed. Update plays the push and release emitters when the animation reports those
 * events, at most once per frame.
 */
using System;
using System.Linq;
using BrutalQuest.Scenes;
using XNaN;
using System.Xml;
using XNaN.Objects;
using XNaN.Objects.Collision;
using XNaN.Objects.Sound;

namespace BrutalQuest.Objects.Interactive
{
    public class Button : ProximityTriggerObject
    {
        /// <summary>
        /// Read from the TriggerOnce attribute. When true, activation turns ProximityActivated off
        /// so the button does not react again.
        /// </summary>
        private Boolean m_triggerOnce;
        /// <summary>
        /// A value of -1 means the spawner is left alone. Any other value becomes the map's
        /// ActiveSpawnerId on activation.
        /// </summary>
        private int m_spawnId;
        protected string Target;
        protected string[] Targets;
        /// <summary>
        /// Only set when the Target attribute contains a comma. Otherwise it stays zero and On uses
        /// the single Target.
        /// </summary>
        protected Int32 TargetsCount;
        SoundEmitter m_emitterButtonPush;
        SoundEmitter m_emitterButtonRelease;
        /// <summary>
        /// Frame at which a push or release sound last played. It starts at -1 so the first event
        /// always sounds, and it blocks repeats while the same frame keeps reporting the event.
        /// </summary>
        private int m_lastSoundFrame;
		
        public Button(XmlNode node) : base(node)
        {
            m_spawnId = -1;
            Target = "";
			m_lastSoundFrame = -1;
			

            foreach (XmlAttribute xmlAttribute in node.Attributes)
            {
                switch (xmlAttribute.Name)
                {

                    case "SpawnId":
                        m_spawnId = Int32.Parse(xmlAttribute.Value);
                        break;
                    case "TriggerOnce":
                        m_triggerOnce = Boolean.Parse(xmlAttribute.Value);
                        break;
                    case "Target":
                        // A list such as "DoorA,DoorB" yields two target paths. Split keeps any
                        // spaces around the names.
                        if (xmlAttribute.Value.Contains(','))
                        {
                            Targets = xmlAttribute.Value.Split(',');
                            TargetsCount = Targets.Count();

                        }
                        else
                            Target = xmlAttribute.Value;
                        break;
                }
            }

            m_emitterButtonPush = new SoundEmitter("Main", "ButtonPush", true);
            AddChild(m_emitterButtonPush);
            m_emitterButtonRelease = new SoundEmitter("Main", "ButtonRelease", true);
            AddChild(m_emitterButtonRelease);
        }

        public override void Trigger()
        {
			// Only an unpressed button (frame 0) reacts, so repeated triggers do not replay the
			// cue.
			if (Sprite.CurrentAnimation.CurrentFrame == 0)
			{
				Manager.Sound.PlayCue("Main", "ButtonPush");
				Sprite.CurrentAnimation.CurrentFrame = 1;
			}
        }

        public override void On(Character character)
        {
            if (m_spawnId > -1)
                ((Map)Manager.Scene.ActiveScene).ActiveSpawnerId = m_spawnId;

            // Each path is resolved from the scene root. A path that reaches anything other than a
            // TriggerableObject throws, and any targets after it are not triggered.
            if (TargetsCount > 0)
            {
                for (Int32 i = 0; i < TargetsCount; i++)
                {
                    ContainerObject active = Scene.Root.TraverseNode(Targets[i]);

                    if (active is TriggerableObject)
                        ((TriggerableObject)active).Trigger();
                    else
                        throw new Exception("Target is not a TriggerableObject");
                }
                
            }
            else if (Target != String.Empty && Target != "None")
            {
                // An empty value and "None" both mean there is no target.
                ContainerObject active = Scene.Root.TraverseNode(Target);

                if (active is TriggerableObject)
                    ((TriggerableObject)active).Trigger();
                else
                    throw new Exception("Target is not a TriggerableObject");
            }

            if (m_triggerOnce)
            {
                this.ProximityActivated = false;
            }
        }

        /// <summary>
        /// Performs the same switch-off as the end of On, for code that uses the button without
        /// calling On.
        /// </summary>
        public void TriggerOnceSet()
        {
            if (m_triggerOnce)
            {
                this.ProximityActivated = false;
            }
        }

        public override void Off()
        {
			// Returning to frame 0 makes the button unpressed again, so a later Trigger presses
			// it.
			Manager.Sound.PlayCue("Main", "ButtonRelease");
            Sprite.CurrentAnimation.CurrentFrame = 0;
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            if(Sprite !=null)
            {
                if(Sprite.CurrentAnimation.CheckTriggeredEvents("Push"))
                {
                    if (m_lastSoundFrame != Sprite.CurrentAnimation.CurrentFrame)
                    {
                        m_emitterButtonPush.Play(false, true);
                        m_lastSoundFrame = Sprite.CurrentAnimation.CurrentFrame;
                    }
                }
                else if(Sprite.CurrentAnimation.CheckTriggeredEvents("Release"))
                {
					if (m_lastSoundFrame != Sprite.CurrentAnimation.CurrentFrame)
					{
						m_emitterButtonRelease.Play(false, true);
						m_lastSoundFrame = Sprite.CurrentAnimation.CurrentFrame;
					}
                }
            }
        }
    }
}
