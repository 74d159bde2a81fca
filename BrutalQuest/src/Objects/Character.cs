/*
 * Implements the player's combatant: a tank or spider lower body, a brain or cowboy upper body,
 * five weapon slots, an item inventory and ten fading projectile lines drawn every frame. Update
 * moves the character, sends it to the nearest spawn pad after too many long collisions, turns the
 * upper body toward Sight, fades it out after an exit, drives engine and footstep sounds and, in
 * multiplayer, points an indicator at the other character. ChangeWeapon calls feed a timer that
 * GetWeaponChangeId reads, so a pickup can learn which slot the change has been held on.
 * CollisionHit handles pickups, doors, exits and triggers, and SaveData and LoadData read and
 * write health and slots as lines in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using XNaN;
using XNaN.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN.Objects.Collision;
using XNaN.Objects.Particles;
using BrutalQuest.Objects.Weapons;
using BrutalQuest.Objects.Interactive;
using BrutalQuest.Scenes;
using XNaN.Objects.Sound;

namespace BrutalQuest.Objects
{
    public class Character : MovingObject
    {
        /// <summary>
        /// Lower body; Update sets its animation speed from the current speed and reads its
        /// footstep events.
        /// </summary>
        private PlayerBottom m_playerBottom;
        /// <summary>
        /// Upper body; it is turned toward Sight and is the parent of every weapon and of the cigar
        /// smoke.
        /// </summary>
        private PlayerTop m_playerTop;
        /// <summary>
        /// One of the weapons in m_weaponList, or null while AddWeapon replaces the selected slot.
        /// </summary>
        public Weapon CurrentWeapon;

        private ParticleSystem m_particleSmoke;

        /// <summary>
        /// Aim direction. A zero vector leaves the upper body's rotation as it was.
        /// </summary>
        public Vector2 Sight = new Vector2(0.0f, -1.0f);

        public BrutalPlayer OwnerPlayer;

        private SoundEmitter m_emitterTankEngine;
        private SoundEmitter m_emitterSpiderWalk;
        /// <summary>
        /// Animation frame that last played a footstep, so a frame whose event stays triggered for
        /// several updates plays it only once.
        /// </summary>
        private int m_lastSpiderWalkFrame;
        /// <summary>
        /// Set by touching an exit; Update then fades the character out and removes it.
        /// </summary>
        private bool m_fadeOut;

        public int ProjectileI;
        /// <summary>
        /// Created in the constructor. Update lowers each Alpha by TimeMultiplier per second, and
        /// Draw shows only lines whose Alpha is above zero.
        /// </summary>
        public ProjectileLine[] ProjectileLines = new ProjectileLine[10];
        /// <summary>
        /// Indexed by button id 0 to 4. The constructor puts an Uzi in slot 0 and a GutRipper in
        /// slot 4.
        /// </summary>
        private Weapon[] m_weaponList = new Weapon[5];
        /// <summary>
        /// Held items are hidden and not proximity activated until InventoryDropAll releases them.
        /// </summary>
        public List<Item> Inventory = new List<Item>(10);

        /// <summary>
        /// Seconds during which ChangeWeapon has been called on every frame; GetWeaponChangeId
        /// compares it with 0.6.
        /// </summary>
        private float m_changeWeaponTimer;
        private int m_changeWeaponId;
        /// <summary>
        /// Set by ChangeWeapon and cleared at the end of each Update, so the timer keeps growing
        /// only while ChangeWeapon is called before every Update.
        /// </summary>
        private bool m_justChangedWeapon;

        /// <summary>
        /// The engine loop starts on the first Update. RemovedFromScene clears this flag, so the
        /// loop starts again when the character returns to a scene.
        /// </summary>
        private bool m_tankSoundStarted;

        /// <summary>
        /// Exists only in multiplayer. It is added to the scene root rather than to this object, so
        /// it must be removed and disposed separately.
        /// </summary>
        private SpriteObject m_playerIndicator;
        /// <summary>
        /// Shared by all characters and loaded by the first constructor that finds it null.
        /// </summary>
        private static Texture2D sm_projectileLineTexture;

        public Character(CharacterTypes type, CharacterSkins skin, BrutalPlayer ownerPlayer)
        {
            this.OwnerPlayer = ownerPlayer;

            // Any type other than Spider builds the tank, with its own health, movement values and
            // looping engine sound.
            if (type == CharacterTypes.Spider)
            {
                m_playerBottom = new PlayerBottom("Spider");
                this.SetHealthParameters(100, 200, 100);
                this.SetMovingParameters(500.0f, 500.0f, 3.0f, 100.0f, 200.0f, 5.0f, 0.5f);
                m_emitterSpiderWalk = new SoundEmitter("Main", "SpiderWalk", true);
                this.AddChild(m_emitterSpiderWalk);
            }
            else
            {
                m_playerBottom = new PlayerBottom("Tank");
                this.SetHealthParameters(150, 250, 150);
                this.SetMovingParameters(4.0f, 4.0f, 2.5f, 150.0f, 200.0f, 7.0f, 0.75f);
                m_emitterTankEngine = new SoundEmitter("Main", "TankEngine", true);
                this.AddChild(m_emitterTankEngine);
            }

            // Any skin other than Brain gets the cowboy top. Its cigar smoke is a child of the
            // top, so it turns with the aim.
            if (skin == CharacterSkins.Brain)
            {
                m_playerTop = new PlayerTop("Brain");
                this.BloodColor = Color.PaleVioletRed;
            }
            else
            {
                m_playerTop = new PlayerTop("Cowboy");
                this.BloodColor = Color.DarkRed;

                m_particleSmoke = Manager.Particle.GetParticleSystemCopy("CigarSmoke");
                m_particleSmoke.Start();
                m_particleSmoke.Position = new Vector2(0.21f, -0.3f);
                m_particleSmoke.ParticleDepth = 0.0f;

                m_playerTop.AddChild(m_particleSmoke);
            }

            this.HitBox = new HitBox(Vector2.Zero, new Vector2(0.8f, 0.8f));
            this.HitBoxEnabled = true;

            this.SetSound("GeneralEnemyHitsound", "Explosion");

            this.AddChild(m_playerBottom);
            this.AddChild(m_playerTop);

            m_weaponList[0] = null;
            m_weaponList[1] = null;
            m_weaponList[2] = null;
            m_weaponList[3] = null;
            m_weaponList[4] = null;

            // Neither weapon is selected yet because CurrentWeapon is null. ChangeWeapon(0) then
            // selects the Uzi and records slot 0 as a change press.
            this.AddWeapon(0, new Uzi(-1));
            this.AddWeapon(4, new GutRipper());
            ChangeWeapon(0);


            // The indicator starts fully transparent and outside the scene. Update attaches it
            // once another character is found.
            if (!OwnerPlayer.SinglePlayer)
            {
                m_playerIndicator = new SpriteObject();
                m_playerIndicator.Sprite = Manager.Sprite.GetSpriteCopy("PlayerIndicator");
                m_playerIndicator.Sprite.ChangeAnimation("BASE", true);
                m_playerIndicator.Size = new Vector2(0.2f);
                m_playerIndicator.Color = Color.CornflowerBlue;
                m_playerIndicator.Depth = 0.4f;
                m_playerIndicator.Alpha = 0.0f;
            }

            // Every line exists before Update and Draw index them. Draw skips a line until its
            // Alpha is above zero.
            for (int i = 0; i < 10; i++)
            {
                ProjectileLines[i] = new ProjectileLine(Vector2.Zero, Vector2.Zero, 0.0f, Color.White, 0.0f, 1.0f);
            }

            if (sm_projectileLineTexture == null)
            {
                sm_projectileLineTexture = XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/Weapons/FadeLine");
            }
        }

        public override void Dispose()
        {
            // The indicator hangs from the scene root, so base.Dispose on this object would not
            // reach it.
            if (m_playerIndicator != null)
            {
                m_playerIndicator.Dispose();
            }

            base.Dispose();
            m_playerBottom = null;
            m_playerTop = null;
            m_weaponList[0] = null;
            m_weaponList[1] = null;
            m_weaponList[2] = null;
            m_weaponList[3] = null;
            m_weaponList[4] = null;
            CurrentWeapon = null;
            m_particleSmoke = null;
            m_emitterTankEngine = null;
            m_emitterSpiderWalk = null;
            m_playerIndicator = null;
        }

        public override void Update(float deltaTime)
        {
            CalculateMove(deltaTime);

            // After more than 20 long collisions the character is taken as stuck. It moves to the
            // closest spawn pad by squared distance, or to the owner's start position if the map
            // has no pads, and the jump is marked by an explosion effect and sound.
            if (LongCollisions > 20)
            {
                SpawnPad closest = null;
                float dist = 99999.0f;

                foreach (SpawnPad spawnPad in (Manager.Scene.ActiveScene as Map).SpawnPads)
                {
                    float d = (spawnPad.GlobalPosition - this.GlobalPosition).LengthSquared();

                    // The closest == null test takes the first pad even when it lies farther away
                    // than the 99999 starting distance.
                    if (d < dist || closest == null)
                    {
                        closest = spawnPad;
                        dist = d;
                    }
                }

                if (closest != null)
                {
                    this.Position = closest.GlobalPosition - closest.ProximityOffset;
                }
                else
                {
                    this.Position = OwnerPlayer.StartPosition;
                }

                LongCollisions = 0;

                ParticleSystem ps = Manager.Particle.GetParticleSystemCopy("ExplosionRocketLauncher");
                ps.RemoveWhenDone = true;
                ps.Position = this.Position;
                ps.ParticleDepth = 0.0f;
                Manager.Scene.ActiveScene.Root.AddChild(ps);
                ps.Start();

                SoundEmitter soundEmitter = new SoundEmitter("Main", "Explosion", true);
                soundEmitter.Position = this.Position;
                soundEmitter.RemoveWhenDone = true;
                Manager.Scene.ActiveScene.Root.AddChild(soundEmitter);
                soundEmitter.SelfStart = true;
                soundEmitter.AutoDistance = true;
                soundEmitter.PlayingAverage = false;
            }

            // Leg animation speed follows the speed ratio: half of ForwardMaxSpeed gives 60 frames
            // per second, and standing still gives 0, which freezes the legs.
            m_playerBottom.Sprite.CurrentAnimation.FramesPerSecond = CurrentSpeed / ForwardMaxSpeed * 120.0f;

            if (Sight != Vector2.Zero)
            {
                m_playerTop.RotateTo(Sight * -1, false);
                // The top is a child of the body, so the body's rotation is subtracted to keep the
                // aim in world space.
                m_playerTop.Rotation -= this.Rotation;
            }

            // The fade loses 0.5 alpha per second, so it takes about two seconds from full. At the
            // end the character leaves its parent, and its alphas and Enabled are restored so the
            // same object can be used again. The return skips the rest of the update.
            if (m_fadeOut && m_playerTop.Alpha > 0.0f)
            {
                m_playerTop.Alpha -= deltaTime * 0.5f;
                m_playerBottom.Alpha -= deltaTime * 0.5f;
                CurrentWeapon.Alpha -= deltaTime * 0.5f;

                if (m_playerTop.Alpha < 0.0f)
                {
                    this.RemoveFromParent();

                    if (m_playerIndicator != null)
                    {
                        m_playerIndicator.RemoveFromParent();
                    }

                    m_fadeOut = false;
                    m_playerTop.Alpha = 1.0f;
                    m_playerBottom.Alpha = 1.0f;
                    CurrentWeapon.Alpha = 1.0f;
                    this.Enabled = true;
                    return;
                }
            }

            for (int i = 0; i < 10; i++)
            {
                if (ProjectileLines[i].Alpha > 0.0f)
                {
                    ProjectileLines[i].Alpha -= deltaTime * ProjectileLines[i].TimeMultiplier;
                }
            }

            // The base update runs after this frame's movement and rescue, so it sees the new
            // position.
            base.Update(deltaTime);

            if (m_emitterTankEngine != null)
            {
                if (!m_tankSoundStarted)
                {
                    m_emitterTankEngine.Play(false, true);
                    m_tankSoundStarted = true;
                }

                // The engine sound's Velocity variable receives the squared speed, not the speed.
                m_emitterTankEngine.SetVariable("Velocity", Velocity.LengthSquared());
            }

            if (m_emitterSpiderWalk != null)
            {
                // A footstep plays only on a Footstep event at a frame number other than the one
                // that played last.
                if (m_playerBottom.Sprite.CurrentAnimation.CheckTriggeredEvents("Footstep"))
                {
                    if (m_lastSpiderWalkFrame != m_playerBottom.Sprite.CurrentAnimation.CurrentFrame)
                    {
                        m_emitterSpiderWalk.Play(false, true);
                        m_lastSpiderWalkFrame = m_playerBottom.Sprite.CurrentAnimation.CurrentFrame;
                    }
                }
            }

            // If ChangeWeapon was called since the last Update the hold time grows; otherwise id
            // and timer reset. At 60 updates per second, calling ChangeWeapon(2) every frame makes
            // GetWeaponChangeId return 2 after about 37 frames.
            if (m_justChangedWeapon)
            {
                m_changeWeaponTimer += deltaTime;
            }
            else
            {
                m_changeWeaponId = 0;
                m_changeWeaponTimer = 0.0f;
            }

            m_justChangedWeapon = false;

            if (m_playerIndicator != null)
            {
                Character other = null;

                // The last character in the list that is not this one becomes the target.
                for (int i = 0; i < (this.Scene as Map).Characters.Count; i++)
                {
                    if ((this.Scene as Map).Characters[i] != this)
                    {
                        other = (this.Scene as Map).Characters[i];
                    }
                }

                if (other != null)
                {
                    if (!m_playerIndicator.IsChild)
                    {
                        this.Scene.Root.AddChild(m_playerIndicator);
                    }

                    Vector2 direction = other.GlobalPosition - GlobalPosition;
                    float distanceSquared = direction.LengthSquared();
                    direction.Normalize();
                    m_playerIndicator.Position = GlobalPosition + direction;
                    m_playerIndicator.RotateTo(other.GlobalPosition, true);
                    // Alpha grows with squared distance: at distance 3 it is 0.1, and it reaches 1
                    // at about 9.5 units. The indicator sits one unit from the character toward
                    // the other one.
                    m_playerIndicator.Alpha = distanceSquared / 90.0f;
                }
                else
                {
                    m_playerIndicator.Alpha = 0.0f;
                }
            }
        }

        protected override bool CollisionHit(CollisionResult result)
        {
            // Pickups, unlocked doors, exits and triggers return false. A door that stays shut,
            // and any other object, return true.
            if (result.Object is PickUps.PickUp)
            {
                return false;
            }

            if (result.Object is Interactive.Door)
            {
                Door door = result.Object as Door;

                // The door opens only if it needs an item and the inventory holds an item with
                // that name. The item is consumed only if it is marked RemoveWhenUsed. A door that
                // needs no item returns true.
                if (door.RequiresItem && InventoryHas(door.RequiredItem))
                {
                    door.Trigger();

                    if (InventoryGet(door.RequiredItem).RemoveWhenUsed)
                    {
                        InventoryRemove(door.RequiredItem);
                    }

                    return false;
                }

                return true;
            }

            if (result.Object is Exit)
            {
                // An exit reports the map to the owner, starts the fade and disposes every held
                // item. It then disables the character until Update ends the fade.
                if (OwnerPlayer != null)
                {
                    ResetMovement();
                    OwnerPlayer.FoundExit(Manager.Scene.ActiveScene as Map);
                    this.m_fadeOut = true;
                    this.InventoryClear();
                    this.Enabled = false;
                }
                return false;
            }

            if (result.Object is CollisionTrigger)
            {
                (result.Object as CollisionTrigger).Trigger();

                return false;
            }

            return true;
        }

        public override void Draw()
        {
            // Only projectile lines are drawn here, each using its Alpha as the colour's alpha and
            // the shared fade texture.
            for (int i = 0; i < 10; i++)
            {
                if (ProjectileLines[i].Alpha > 0.0f)
                {
                    Manager.Graphic.DrawLine(
                            ProjectileLines[i].Start,
                            ProjectileLines[i].End,
                            ProjectileLines[i].Width,
                            new Color(ProjectileLines[i].Color, ProjectileLines[i].Alpha),
                            true,
                            sm_projectileLineTexture);
                }
            }
        }

        public override void Died(Living byWho)
        {
            // Items are scattered before the owner is told of the death, so they land at the place
            // of death.
            base.Died(byWho);
            InventoryDropAll();
            OwnerPlayer.Died(Manager.Scene.ActiveScene as Map);

            ParticleSystem ps = Manager.Particle.GetParticleSystemCopy("Explosion");
            ps.Position = GlobalPosition;
            ps.ParticleDepth = 0.49f;
            ps.Start();
            Manager.Scene.ActiveScene.Root.AddChild(ps);

            SoundEmitter soundEmitter = new SoundEmitter("Main", "Explosion", true);
            soundEmitter.Position = this.GlobalPosition;
            soundEmitter.RemoveWhenDone = true;
            Manager.Scene.ActiveScene.Root.AddChild(soundEmitter);
            soundEmitter.SelfStart = true;
            soundEmitter.AutoDistance = true;
            soundEmitter.PlayingAverage = false;
        }

        public void Attack()
        {
            if (CurrentWeapon != null)
            {
                CurrentWeapon.Fire();
            }
        }

        private void ReloadWeapon()
        {
        }

        /// <summary>
        /// Returns the slot of the ongoing change once it has been held for more than 0.6 seconds,
        /// and -1 otherwise. The Shotgun pickup uses it to choose a slot.
        /// </summary>
        public int GetWeaponChangeId()
        {
            if (m_changeWeaponTimer > 0.6f)
            {
                return m_changeWeaponId;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// A weapon already in the slot is dropped. If that weapon was selected, the new one is
        /// selected in its place. The new weapon becomes a child of the top with this character as
        /// Holder.
        /// </summary>
        public void AddWeapon(int buttonId, Weapon weapon)
        {
            bool selectAfterDrop = false;

            if (m_weaponList[buttonId] != null)
            {
                if (m_weaponList[buttonId] == CurrentWeapon)
                {
                    selectAfterDrop = true;
                    CurrentWeapon.DeSelected();
                    CurrentWeapon = null;
                }

                m_weaponList[buttonId].Drop();
                m_weaponList[buttonId] = null;
            }

            m_weaponList[buttonId] = weapon;
            m_weaponList[buttonId].Holder = this;

            Manager.Sound.PlayCue("Main", "WeaponSwitch");

            m_playerTop.AddChild(weapon);

            if (selectAfterDrop)
            {
                CurrentWeapon = m_weaponList[buttonId];
                CurrentWeapon.Selected();
            }

            // After this reset GetWeaponChangeId returns -1 until a change is held for another 0.6
            // seconds, so one hold cannot collect a second weapon straight away.
            m_justChangedWeapon = false;
            m_changeWeaponId = 0;
            m_changeWeaponTimer = 0.0f;
        }

        public void ChangeWeapon(int buttonId)
        {
            // An empty slot or the selected one leaves the weapon unchanged. The press is still
            // recorded below, so holding an empty slot's button can let a pickup claim that slot.
            if (m_weaponList[buttonId] != null && m_weaponList[buttonId] != CurrentWeapon)
            {
                if (CurrentWeapon != null)
                {
                    if (CurrentWeapon != m_weaponList[buttonId])
                    {
                        Manager.Sound.PlayCue("Main", "WeaponSwitch");
                    }

                    CurrentWeapon.DeSelected();
                }
                
                CurrentWeapon = m_weaponList[buttonId];
                CurrentWeapon.Selected();
            }

            m_justChangedWeapon = true;
            m_changeWeaponId = buttonId;
        }

        public bool HasWeapon(WeaponType type)
        {
            // Searches slots 0 to 3 only, so the weapon in slot 4 is never reported. The same
            // holds for GetWeapon.
            for (int i = 0; i < 4; i++)
            {
                if (m_weaponList[i] != null && m_weaponList[i].Type == type)
                {
                    return true;
                }
            }

            return false;
        }

        public Weapon GetWeapon(WeaponType type)
        {
            // Returns the first weapon of that type in slots 0 to 3, or null.
            for (int i = 0; i < 4; i++)
            {
                if (m_weaponList[i] != null && m_weaponList[i].Type == type)
                {
                    return m_weaponList[i];
                }
            }

            return null;
        }

        public Weapon GetWeaponAtPosition(int position)
        {
            return m_weaponList[position];
        }

        public void InventoryClear()
        {
            for (int i = 0; i < Inventory.Count; i++)
            {
                Inventory[i].Dispose();
            }

            Inventory.Clear();
        }

        /// <summary>
        /// Items are matched by Name. Get returns the first match or null, and Remove disposes and
        /// removes only the first match.
        /// </summary>
        public bool InventoryHas(string name)
        {
            for (int i = 0; i < Inventory.Count; i++)
            {
                if (Inventory[i].Name == name)
                {
                    return true;
                }
            }

            return false;
        }

        public Item InventoryGet(string name)
        {
            for (int i = 0; i < Inventory.Count; i++)
            {
                if (Inventory[i].Name == name)
                {
                    return Inventory[i];
                }
            }

            return null;
        }

        public void InventoryRemove(string name)
        {
            for (int i = 0; i < Inventory.Count; i++)
            {
                if (Inventory[i].Name == name)
                {
                    Inventory[i].Dispose();
                    Inventory.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Each item becomes visible and collectable again. It is placed half a unit from the
        /// character at a random angle: the up vector is rotated by a value in [0, 2π) and halved.
        /// The list is cleared without disposing the items.
        /// </summary>
        public void InventoryDropAll()
        {
            Random random = new Random();

            for (int i = 0; i < Inventory.Count; i++)
            {
                Inventory[i].ProximityActivated = true;
                Inventory[i].Visible = true;
                
                float randAngel = (float)random.NextDouble();
                randAngel *= (float)Math.PI * 2;

                Vector2 dir = -Vector2.UnitY;
                dir = Vector2.Transform(dir, Matrix.CreateRotationZ(randAngel));
                dir /= 2.0f;

                Inventory[i].Position = GlobalPosition + dir;
            }

            Inventory.Clear();
        }

        public void InventoryAdd(Item item)
        {
            Inventory.Add(item);
            item.ProximityActivated = false;
            item.Visible = false;
        }

        protected override void RemovedFromScene()
        {
            base.RemovedFromScene();

            // Stopping the engine and clearing the flag lets the next Update restart the loop.
            if (m_emitterTankEngine != null && m_tankSoundStarted)
            {
                m_emitterTankEngine.Stop();
                m_tankSoundStarted = false;
            }
        }

        /// <summary>
        /// Writes the health line, then one line per slot in order: '#' for an empty slot,
        /// otherwise slot index, numeric WeaponType and CurrentAmmo joined by colons. LoadData
        /// reads the same layout.
        /// </summary>
        public void SaveData(StreamWriter writer)
        {
            writer.WriteLine(Health);

            for (int i = 0; i < m_weaponList.Count(); i++)
            {
                if (m_weaponList[i] == null)
                {
                    writer.WriteLine("#");
                    continue;
                }

                writer.WriteLine(i.ToString() + ":" + (int)m_weaponList[i].Type + ":" + m_weaponList[i].CurrentAmmo);
            }
        }

        public void LoadData(StreamReader reader)
        {
            this.SetHealth(int.Parse(reader.ReadLine()));

            for (int i = 0; i < m_weaponList.Count(); i++)
            {
                string line = reader.ReadLine();

                // A '#' line leaves whatever weapon is in that slot. Any other line builds the
                // weapon from its type, sets its ammo and places it with AddWeapon, which drops
                // the weapon already there.
                if (line != "#")
                {
                    string[] split = line.Split(':');

                    Weapon weapon = Weapon.GetWeaponByType((WeaponType)int.Parse(split[1]));
                    weapon.SetAmmo(int.Parse(split[2]));
                    AddWeapon(int.Parse(split[0]), weapon);
                }
            }
        }
    }
}
