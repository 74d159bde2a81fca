/*
 * An item that can be placed from XML or from code. When the proximity trigger fires On, the item
 * is put into the character's inventory, a sound cue plays and a pickup message is shown. The XML
 * constructor reads only RemoveWhenUsed itself and passes the node on to the base. Trigger and Off
 * do nothing.
 */
using System;
using XNaN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using XNaN.Objects;
using XNaN.Graphics;
using System.Xml;
using BrutalQuest.Objects;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Objects.Interactive
{
    public class Item : ProximityTriggerObject
    {
        public bool RemoveWhenUsed;

        public Item(XmlNode node)
            : base(node)
        {
            // Attributes other than RemoveWhenUsed are ignored here. bool.Parse throws on any
            // value other than true or false, without regard to case.
            foreach (XmlAttribute attr in node.Attributes)
            {
                switch (attr.Name)
                {
                    case "RemoveWhenUsed":
                        RemoveWhenUsed = bool.Parse(attr.Value);
                        break;
                }
            }
            Depth = 0.8f;
        }

        public Item(string name, Vector2 position, Sprite sprite, 
            Vector2 size, bool removeWhenUsed)
        {
            Name = name;
            Position = position;
            Sprite = sprite;
            Sprite.ChangeAnimation("BASE", true);
            Size = size;
            RemoveWhenUsed = removeWhenUsed;
            Depth = 0.8f;
        }

        public override void Trigger()
        {
        }

        public override void On(Character character)
        {
            character.InventoryAdd(this);

            // The name is split before its second capital letter to build the message. For
            // example, "RedKey" becomes "Red Key". With no later capital, splitIndex stays at
            // Name.Length and the second part is empty.
            int splitIndex = Name.Length;

            // The loop starts at index 1, so a capital first letter never counts as a split point.
            for (int i = 1; i < Name.Length; ++i)
            {
                if (Char.IsUpper(Name[i]))
                {
                    splitIndex = i;
                    break;
                }
            }

            Manager.Sound.PlayCue("Main", "WeaponSwitch");
            character.OwnerPlayer.AddGUIText("You picked up a " +
                Name.Substring(0, splitIndex) + " " + Name.Substring(splitIndex));
        }

        public override void Off() 
        { 
        }
    }
}
