/*
 * A button that fires its target only once both buttons sharing a PairId have been pressed. The
 * Map scene's DependentPairs dictionary holds the first pressed button of each pair. When the
 * second one arrives and finds that entry, it runs the base On, makes the waiting button trigger
 * once, clears the slot and records the id in DependentTriggered. Off clears the slot again. Both
 * methods first require the first target, or the single Target, to be a TriggerableObject and
 * throw otherwise.
 */
using System;
using System.Linq;
using System.Xml;

namespace BrutalQuest.Objects.Interactive
{
    public class DependentButton : Button
    {
        #region Member Variables
        private int m_pairId;
        #endregion

        public DependentButton(XmlNode node) : base(node)
        {
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "PairId":
                        {
                            // A missing PairId attribute leaves the id at 0, and a non-numeric
                            // value makes int.Parse throw.
                            m_pairId = int.Parse(attribute.Value);
                            break;
                        }
                }
            }
            AddChild(new LampPair(m_pairId, Sprite.Name.Contains("Rusty")));
        }

        public override void On(Character character)
        {
            if (TargetsCount > 0)
            {
                // With a target list only its first entry is checked; otherwise the single Target
                // is used, and both branches then apply the same pairing logic.
                XNaN.Objects.ContainerObject target = Scene.Root.TraverseNode(Targets[0]);
                if (target is TriggerableObject)
                {
                    // Both checks are needed because Off keeps the key but stores null. Example:
                    // pressing A stores A under the id; pressing B then finds A, fires B's own
                    // target, makes A fire once, nulls the slot and records the id.
                    if (((Scenes.Map)Scene).DependentPairs.ContainsKey(m_pairId) && ((Scenes.Map)Scene).DependentPairs[m_pairId] != null)
                    {
                        base.On(character);
                        ((Scenes.Map)Scene).DependentPairs[m_pairId].TriggerOnceSet();
                        ((Scenes.Map)Scene).DependentPairs[m_pairId] = null;
                        ((Scenes.Map)Scene).DependentTriggered.Add(m_pairId);
                    }
                    else
                    {
                        ((Scenes.Map)Scene).DependentPairs[m_pairId] = this;
                    }
                }
                else
                {
                    throw new Exception("Target is not a TriggerableObject");
                }
            }
            else
            {
                XNaN.Objects.ContainerObject target = Scene.Root.TraverseNode(Target);
                if (target is TriggerableObject)
                {
                    if (((Scenes.Map)Scene).DependentPairs.ContainsKey(m_pairId) && ((Scenes.Map)Scene).DependentPairs[m_pairId] != null)
                    {
                        base.On(character);
                        ((Scenes.Map)Scene).DependentPairs[m_pairId].TriggerOnceSet();
                        ((Scenes.Map)Scene).DependentPairs[m_pairId] = null;
                        ((Scenes.Map)Scene).DependentTriggered.Add(m_pairId);
                    }
                    else
                    {
                        ((Scenes.Map)Scene).DependentPairs[m_pairId] = this;
                    }
                }
                else
                {
                    throw new Exception("Target is not a TriggerableObject");
                }
            }
        }

        /// <summary>
        /// Releasing clears the waiting slot so this button no longer counts toward its pair, then
        /// runs the base release.
        /// </summary>
        public override void Off()
        {
            if (TargetsCount > 0)
            {
                XNaN.Objects.ContainerObject target = Scene.Root.TraverseNode(Targets[0]);
                if (target is TriggerableObject)
                {
                    ((Scenes.Map)Scene).DependentPairs[m_pairId] = null;
                }
                else
                {
                    throw new Exception("Target is not a TriggerableObject");
                }
            }
            else
            {
                XNaN.Objects.ContainerObject target = Scene.Root.TraverseNode(Target);
                if (target is TriggerableObject)
                {
                    ((Scenes.Map)Scene).DependentPairs[m_pairId] = null;
                }
                else
                {
                    throw new Exception("Target is not a TriggerableObject");
                }
            }
            base.Off();
        }

    }
}
