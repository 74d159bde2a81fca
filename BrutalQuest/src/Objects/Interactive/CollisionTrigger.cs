/*
 * An invisible, hit-box-only object that acts once when triggered. XML attributes give an optional
 * spawner id and one target or a comma-separated list of targets. Trigger sets the map's active
 * spawner if an id was given and triggers each target found by path from the scene root. It then
 * disposes itself, so later triggers never reach it.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using BrutalQuest.Scenes;
using XNaN;
using System.Xml;
using XNaN.Objects.Collision;
using XNaN.Objects;

namespace BrutalQuest.Objects.Interactive
{
    public class CollisionTrigger : TriggerableObject
    {
        private int m_spawnId;
        protected string Target;
        protected string[] Targets;
        protected Int32 TargetsCount;
        
        public CollisionTrigger(XmlNode node)
            : base(node)
        {
            m_spawnId = -1;
            Target = "";
            foreach (XmlAttribute xmlAttribute in node.Attributes)
            {
                switch (xmlAttribute.Name)
                {
                    case "SpawnId":
                        m_spawnId = Int32.Parse(xmlAttribute.Value);
                        break;
                   // Parsed the same way as Button: commas give the Targets list, otherwise the
                   // whole value is the single Target.
                   case "Target":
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

            // The hit box spans Size from the local origin, using Size as it stands after base
            // construction. IsRayQueryable is false, and the object is hidden.
            HitBox = new HitBox(Vector2.Zero, Size);

            HitBoxEnabled = true;
            IsRayQueryable = false;
            Visible = false;
        }

        public override void Trigger()
        {
            if (m_spawnId > -1)
                ((Map)Manager.Scene.ActiveScene).ActiveSpawnerId = m_spawnId;

            // A target that is not a TriggerableObject throws before Dispose is reached, so the
            // trigger survives that call.
            if (TargetsCount > 0)
            {
                for (Int32 i = 0; i < TargetsCount; i ++)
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
                ContainerObject active = Scene.Root.TraverseNode(Target);
            
                if (active is TriggerableObject)
                    ((TriggerableObject)active).Trigger();
                else
                    throw new Exception("Target is not a TriggerableObject");

            }

            // Disposing after the first activation makes the trigger one-shot.
            Dispose();
        }
    }
}
