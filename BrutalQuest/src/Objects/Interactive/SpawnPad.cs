/*
 * A pad that revives dead players when a character carrying a "RevivingUnit" comes near it. The
 * pad's shape sets its proximity offset and range, which are also used to compute the respawn
 * point. On checks the item and whether anyone is dead, takes the item if it is used up, and
 * recreates every dead player's character at one point. Each revival also gets an explosion
 * particle effect and sound. Trigger and Off do nothing, so all the behavior runs in On.
 */
using BrutalQuest.Objects.PickUps;
using XNaN;
using static XNaN.Manager;
using System.Xml;
using XNaN.Objects.Particles;
using XNaN.Objects.Sound;

namespace BrutalQuest.Objects.Interactive
{
    public class SpawnPad : ProximityTriggerObject
    {
        public SpawnPad(XmlNode node) : base(node)
        {
            // A pad wider than tall gets the offset (-1, 0) and any other pad gets (0, -1).
            // Because revived players appear at GlobalPosition - ProximityOffset, they spawn one
            // unit toward +X on a wide pad, or one unit toward +Y on a tall or square pad.
            if (Width > Height)
                ProximityOffset = new Microsoft.Xna.Framework.Vector2(-1.0f, 0.0f);
            else
                ProximityOffset = new Microsoft.Xna.Framework.Vector2(0.0f, -1.0f);

            ProximityRange = 0.4f;

        }

        /// <summary>
        /// Does nothing unless the character holds a reviving unit and at least one player in the
        /// InGame screen is dead, so the unit is never spent when nobody needs reviving.
        /// </summary>
        public override void On(Character character)
        {
            if (character.InventoryHas("RevivingUnit") && ((Screens.InGame)Screen.Get("InGame")).Players.Exists(player => ((BrutalPlayer)player).Dead))
            {
                // The unit is removed before reviving only if its RemoveWhenUsed flag is set;
                // otherwise it stays and can be used again.
                if (character.InventoryGet("RevivingUnit").RemoveWhenUsed)
                {
                    character.InventoryRemove("RevivingUnit");
                }

                var inGame = (Screens.InGame)Screen.Get("InGame");
                // Every dead player is revived at the same point in one call.
                foreach (BrutalPlayer player in inGame.Players)
                {
                    if (player.Dead)
                    {
                        var pos = Microsoft.Xna.Framework.Vector2.Zero;
                        pos = GlobalPosition - ProximityOffset;
                        // A null second argument is passed, and the character is placed into the
                        // active scene, cast to Map.
                        player.CreateCharacter(pos,null,(Scenes.Map)Manager.Scene.ActiveScene);
                        // Uses a copy of the rocket launcher explosion effect. It removes itself
                        // when done and is added to the scene root instead of to the pad.
                        ParticleSystem system = Manager.Particle.GetParticleSystemCopy("ExplosionRocketLauncher");
                        system.RemoveWhenDone = true;
                        system.Position = pos;
                        system.ParticleDepth = 0.0f;
                        Manager.Scene.ActiveScene.Root.AddChild(system);
                        system.Start();
                        SoundEmitter emitter = new SoundEmitter("Main", "Explosion", true);
                        emitter.Position = pos;
                        emitter.RemoveWhenDone = true;
                        Manager.Scene.ActiveScene.Root.AddChild(emitter);
                        emitter.SelfStart = true;
                        emitter.AutoDistance = true;
                        emitter.PlayingAverage = false;
                    }
                }
            }
        }

        public override void Trigger()
        {

        }

        public override void Off()
        {
        }
    }
}
