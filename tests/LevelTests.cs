using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using BrutalQuest.Objects;
using BrutalQuest.Objects.Enemies;
using BrutalQuest.Objects.Interactive;
using BrutalQuest.Objects.Weapons;
using BrutalQuest.Scenes;
using BrutalQuest.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN;
using Xunit;

namespace BrutalQuest.Tests
{
    /// <summary>
    /// A campaign level (the placeholder map Campaign.xml) started from the menus and played with a virtual pad.
    /// </summary>
    public class LevelTests
    {
        /// <summary>
        /// The triggers use the whole short range, so -32768 means released. The sticks use 0 as
        /// their rest position.
        /// </summary>
        private const short Released = -32768, Full = 32767;

        private VirtualPad m_pad;

        private static BrutalPlayer Player
        {
            get { return (BrutalPlayer)((InGame)Manager.Screen.Get("InGame")).Players[0]; }
        }

        private static Map Map
        {
            get { return (Map)Manager.Scene.ActiveScene; }
        }

        private static Func<bool> Seconds(double seconds)
        {
            DateTime? start = null;
            // The clock starts at the first check, when the step reaches the front of the queue,
            // not when the chain is built.
            return () => (DateTime.Now - (start ?? (start = DateTime.Now)).Value).TotalSeconds > seconds;
        }

        private static bool Present(string name)
        {
            return Map.Root.GetChildListCopy().Any(o => o.Name == name);
        }

        private static Weapon Slot(int slot)
        {
            return Player.Character.GetWeaponAtPosition(slot);
        }

        private static bool Opened(string door)
        {
            // A door counts as open once its hit box is off.
            return !((Door)Map.Root.TraverseNode(door)).HitBoxEnabled;
        }

        /// <summary>
        /// Main menu > Single player > Campaign (signing in) > storage > Start Episode 1, up to InGame.
        /// </summary>
        private GameRunner StartCampaign(GameRunner runner)
        {
            runner.Then(() => GameRunner.IsCurrent("LoadGame"), () => m_pad = new VirtualPad())
                  .Then(() => GameRunner.IsCurrent("Trial"))
                  .Press(() => m_pad, VirtualPad.A).Then(() => GameRunner.IsCurrent("MainMenu"))
                  .Press(() => m_pad, VirtualPad.A).Press(() => m_pad, VirtualPad.A)
                  .Press(() => m_pad, VirtualPad.A).Then(() => GameRunner.IsCurrent("SinglePlayerCampaignMenu"))
                  .Press(() => m_pad, VirtualPad.A).Then(() => ((XNaN.Screens.Storage.Select)Manager.Screen.Get("StorageSelect")).Done)
                  .Press(() => m_pad, VirtualPad.A).Then(() => GameRunner.IsCurrent("InGame"));
            return runner;
        }

        /// <summary>
        /// Steers the left stick towards a point each frame; holds when the character is there.
        /// </summary>
        private Func<bool> WalkTo(float x, float y, float near = 0.25f)
        {
            return () =>
            {
                Vector2 way = new Vector2(x, y) - Player.Character.GlobalPosition;
                float length = way.Length();
                // Within the radius both stick axes are zeroed, so the character stops rather than
                // circling the point.
                if (length < near)
                {
                    m_pad.Axis(VirtualPad.LeftX, 0);
                    m_pad.Axis(VirtualPad.LeftY, 0);
                    return true;
                }
                // The stick's length is the distance, clamped to 0.4–1. For example, 5 units away
                // gives a full stick, 0.7 gives 0.7, and 0.3 gives 0.4, so the character slows
                // near the point but never stalls.
                way *= MathHelper.Clamp(length, 0.4f, 1f) / length;
                m_pad.Axis(VirtualPad.LeftX, (short)(way.X * Full));
                m_pad.Axis(VirtualPad.LeftY, (short)(way.Y * Full));
                return false;
            };
        }

        /// <summary>
        /// Walks onto a pickup, holding the weapon-change button of a slot until the pickup is taken.
        /// </summary>
        private GameRunner PickUp(GameRunner runner, string name, float x, float y, int button = -1)
        {
            // A tighter radius than the default makes the character actually stand on the pickup.
            Func<bool> walk = WalkTo(x, y, 0.08f);
            // The step also ends if the pickup has already gone. With the default button of -1,
            // the button is only set to up, never pressed.
            return runner.Then(() => !Present(name) || walk(), () =>
                         {
                             m_pad.Axis(VirtualPad.LeftX, 0);
                             m_pad.Axis(VirtualPad.LeftY, 0);
                             m_pad.Button(button, button >= 0);
                         })
                         .Then(() => !Present(name), () => m_pad.Button(button, false));
        }

        /// <summary>
        /// Walks over ammo pickups (name, x, y, slot, amount); each slot's weapon gets what the names of those still lying there say, up to its maximum.
        /// </summary>
        private GameRunner Ammo(GameRunner runner, params object[] pickups)
        {
            // Expected ammo is worked out in a step, when the chain reaches it, because earlier
            // firing changes the current ammo.
            int[] expected = new int[4];
            runner.Then(() => true, () =>
            {
                for (int slot = 0; slot < 4; slot++)
                {
                    expected[slot] = Slot(slot).CurrentAmmo;
                    for (int i = 0; i < pickups.Length; i += 5)
                    {
                        // Pickups come in groups of five, and the casts unbox exactly. Coordinates
                        // must be float literals (13f, not 13) and the slot and amount must be
                        // ints, or the step throws. Example: an uzi with 40 rounds and both uzi
                        // pickups (100 and 25) still lying expects 165, cut to MaxAmmo if that is
                        // lower.
                        expected[slot] += (int)pickups[i + 3] == slot && Present((string)pickups[i]) ? (int)pickups[i + 4] : 0;
                    }
                    expected[slot] = Math.Min(expected[slot], Slot(slot).MaxAmmo);
                }
            });
            // The pickups are walked in the order given.
            for (int i = 0; i < pickups.Length; i += 5)
            {
                PickUp(runner, (string)pickups[i], (float)pickups[i + 1], (float)pickups[i + 2]);
            }
            return runner.Then(() => true, () => Assert.Equal(expected, Enumerable.Range(0, 4).Select(slot => Slot(slot).CurrentAmmo)));
        }

        /// <summary>
        /// Selects a weapon with its button, aims at a point and fires until it has spent ammo.
        /// </summary>
        private GameRunner Fire(GameRunner runner, int button, int slot, WeaponType type, Vector2 target)
        {
            // The ammo count is read only once the weapon is current, so switching weapons doesn't
            // count as a shot.
            int before = 0;
            return runner.Press(() => m_pad, button)
                .Then(() => Player.Character.CurrentWeapon == Slot(slot), () =>
                {
                    Assert.Equal(type, Slot(slot).Type);
                    before = Slot(slot).CurrentAmmo;
                    // The aim is normalized, so the right stick is pushed fully in the target's
                    // direction.
                    Vector2 aim = Vector2.Normalize(target - Player.Character.GlobalPosition);
                    m_pad.Axis(VirtualPad.RightX, (short)(aim.X * Full));
                    m_pad.Axis(VirtualPad.RightY, (short)(aim.Y * Full));
                })
                .Then(GameRunner.Frames(5), () => m_pad.Axis(VirtualPad.RightTrigger, Full))
                .Then(() => Slot(slot).CurrentAmmo < before, () => m_pad.Axis(VirtualPad.RightTrigger, Released));
        }

        /// <summary>
        /// Aims the right stick at the nearest enemy and fires until the player has killed that many;
        /// it holds fire while a wall, door or prop stands between them (the uzi's ammo would run out on the wall).
        /// </summary>
        private Func<bool> FightUntilKills(int kills)
        {
            return () =>
            {
                // The nearest enemy is chosen by squared distance. With no enemy left, seen stays
                // false and the trigger is released.
                Enemy enemy = Map.Root.GetChildListCopy().OfType<Enemy>().OrderBy(e => (e.GlobalPosition - Player.Character.GlobalPosition).LengthSquared()).FirstOrDefault();
                bool done = Player.Statistics.Kills >= kills, seen = false;
                if (enemy != null && !done)
                {
                    Vector2 from = Player.Character.GlobalPosition, to = enemy.GlobalPosition;
                    List<XNaN.Objects.Collision.RayCollisionResult> between;
                    Manager.Collision.CheckRay(ref from, ref to, out between, false, 0);
                    // Only hits on living objects are allowed between the player and the enemy. A
                    // wall among the hits holds fire, and an empty hit list counts as seen.
                    seen = between.All(hit => hit.Object is Living);
                    Vector2 aim = Vector2.Normalize(to - from);
                    m_pad.Axis(VirtualPad.RightX, (short)(aim.X * Full));
                    m_pad.Axis(VirtualPad.RightY, (short)(aim.Y * Full));
                }
                // The trigger is set every frame, so it is released once the kills are reached.
                m_pad.Axis(VirtualPad.RightTrigger, seen ? Full : Released);
                return done;
            };
        }

        [Fact]
        public void ALevelIsDrawnThroughTheDualVisionEffect()
        {
            using (GameRunner runner = new GameRunner())
            {
                // These arrays match a 1280×720 back buffer. Pixel (x, y) is at y * 1280 + x.
                Color[] pixels = new Color[1280 * 720], hurt = new Color[1280 * 720];
                Effect effect = null;
                StartCampaign(runner).Then(GameRunner.Frames(30), () =>
                {
                    Manager.Screen.Draw();
                    Manager.Graphic.GraphicsDevice.GetBackBufferData(pixels);
                    effect = Manager.Content.Game.Load<Effect>("DualVision");
                    // Hits of one point (no blood decal) bring the health under a quarter.
                    while (Player.Character.Health > Player.Character.StartHealth / 10)
                    {
                        // For example, a start health of 100 means hitting until 10 or less is
                        // left.
                        Player.Character.Hit(1, null, null);
                    }
                }).Then(() => effect.Parameters["amount"].GetValueSingle() > 0.5f, () =>
                {
                    Manager.Screen.Draw();
                    Manager.Graphic.GraphicsDevice.GetBackBufferData(hurt);
                });
                // 0 means every step ran before the time ran out.
                Assert.Equal(0, runner.Run());

                // The player stands on tiles in the middle of one full screen; left of the map is black.
                Assert.NotEqual(Color.Black, pixels[360 * 1280 + 640]);
                // (640, 360) is the middle of the screen; (10, 360) is near its left edge.
                Assert.Equal(Color.Black, pixels[360 * 1280 + 10]);
                // With one player the effect's middle is the centre of the screen.
                Assert.Equal(new Vector2(0.5f, 0.5f), effect.Parameters["middle"].GetValueVector2());
                Assert.True(effect.Parameters["time"].GetValueSingle() > 0);
                // At low health the tiles below and left of the player (away from his sprite and the HUD) are doubled.
                Assert.Contains(Enumerable.Range(360, 140).SelectMany(y => Enumerable.Range(480, 160).Select(x => y * 1280 + x)), i => pixels[i] != hurt[i]);
            }
        }

        [Fact]
        public void TwoPlayersEachSeeTheirHalfOfTheLevelThroughTheEffect()
        {
            using (GameRunner runner = new GameRunner())
            {
                VirtualPad second = null;
                Color[] pixels = new Color[1280 * 720];
                runner.Then(() => GameRunner.IsCurrent("LoadGame"), () =>
                      {
                          m_pad = new VirtualPad();
                          second = new VirtualPad();
                          // Two sign-in panes let the second pad join as its own player.
                          Microsoft.Xna.Framework.GamerServices.Guide.ShowSignIn(2, false);
                      })
                      .Then(() => GameRunner.IsCurrent("Trial")).Press(() => m_pad, VirtualPad.A)
                      .Then(() => GameRunner.IsCurrent("MainMenu")).Press(() => m_pad, VirtualPad.DPadDown)
                      .Press(() => m_pad, VirtualPad.A).Press(() => m_pad, VirtualPad.A)
                      .Then(() => GameRunner.IsCurrent("LocalLobby")).Press(() => m_pad, VirtualPad.X).Press(() => second, VirtualPad.X)
                      .Press(() => m_pad, VirtualPad.A)
                      .Then(() => GameRunner.IsCurrent("GameLobby")).Press(() => m_pad, VirtualPad.X).Press(() => second, VirtualPad.X)
                      .Then(() => Manager.Session.NetworkSession.IsEveryoneReady).Press(() => m_pad, VirtualPad.A)
                      .Then(() => GameRunner.IsCurrent("InGame")).Then(GameRunner.Frames(30), () =>
                      {
                          Manager.Screen.Draw();
                          Manager.Graphic.GraphicsDevice.GetBackBufferData(pixels);
                      });
                Assert.Equal(0, runner.Run());

                // Each half has its player in its middle on tiles, and the black left of the map at its left.
                Assert.NotEqual(Color.Black, pixels[360 * 1280 + 320]);
                // 320 and 960 are the middles of the left and right halves.
                Assert.NotEqual(Color.Black, pixels[360 * 1280 + 960]);
                Assert.Equal(Color.Black, pixels[360 * 1280 + 10]);
                // 650 is just right of the split, at the left edge of the right half.
                Assert.Equal(Color.Black, pixels[360 * 1280 + 650]);
                // An x of 0.75 is the middle of the right half.
                Assert.Equal(new Vector2(0.75f, 0.5f), Manager.Content.Game.Load<Effect>("DualVision").Parameters["middle"].GetValueVector2());
            }
        }

        [Fact]
        public void APlayerWalksTheCampaignLevelThroughItsDoorsEnemiesAndTeleportToTheExit()
        {
            using (GameRunner runner = new GameRunner())
            {
                int health = 0;
                // These two are built once and combined with another test in their steps'
                // conditions.
                Func<bool> teleport = WalkTo(30f, 7f), exit = WalkTo(38f, 4.5f);
                StartCampaign(runner)
                    // More messages than the HUD holds while none has faded: the newest is shown.
                    .Then(() => true, () =>
                    {
                        // Twenty-five messages are added within one frame, so none has had time to
                        // fade.
                        for (int i = 0; i < 25; i++)
                        {
                            Player.AddGUIText("Message " + i);
                        }
                        Assert.Contains(Player.GUI.Childs.Values, text => text.Visible && text.Text == "Message 24");
                    })
                    // A button with a spawner and no target only sets the spawner.
                    .Then(() => true, () =>
                    {
                        XmlDocument xml = new XmlDocument();
                        // The XML has a SpawnId but no target, which is the case being tested.
                        xml.LoadXml("<Button Name=\"SpawnButton\" Sprite=\"ButtonRusty\" X=\"3\" Y=\"3\" Width=\"0.6\" Height=\"0.6\" SpawnId=\"7\" />");
                        Button button = new Button(xml.DocumentElement);
                        Map.Root.AddChild(button);
                        button.On(Player.Character);
                        Assert.Equal(7, Map.ActiveSpawnerId);
                    })
                    // Walks right and is stopped by the closed door; the camera follows.
                    .Then(() => true, () => m_pad.Axis(VirtualPad.LeftX, Full))
                    .Then(Seconds(4), () =>
                    {
                        m_pad.Axis(VirtualPad.LeftX, 0);
                        // The stick is released first so the position read is where the door
                        // stopped it.
                        Assert.InRange(Player.Character.GlobalPosition.X, 6.9f, 7.2f);
                        Assert.True((Player.Character.GlobalPosition - Player.Camera.GlobalPosition).Length() < 0.01f);
                    })
                    // The keycard goes into the inventory and shows in the HUD; the button opens the door.
                    .Then(WalkTo(4f, 5f)).Then(WalkTo(4f, 7f)).Then(Seconds(0.5), () =>
                    {
                        Assert.Equal("RedKeycard", Player.Character.Inventory.Single().Name);
                        Assert.True(Player.GUI.Childs["Item 0"].Visible);
                    })
                    .Then(WalkTo(6f, 2.7f)).Then(() => Opened("DoorA"))
                    .Then(WalkTo(7f, 4.5f)).Then(WalkTo(9f, 4.6f))
                    // Through the trigger the spawner's enemies come; they are killed, leaving decals; the HUD shows the ammo left.
                    .Then(() => Map.Root.GetChildListCopy().OfType<Humanoid>().Any())
                    .Then(FightUntilKills(3), () => Assert.Contains(Map.Root.GetChildListCopy(), o => o.GetType().Name == "Decal"))
                    .Then(() => Player.GUI.Childs["AmmoBackground"].Childs["Ammo"].Text == Player.Character.CurrentWeapon.CurrentAmmo.ToString())
                    // Health pickups add their health.
                    .Then(() => true, () => health = Player.Statistics.HealthGained)
                    .Then(WalkTo(11.5f, 8.1f)).Then(Seconds(0.5), () =>
                    {
                        Assert.Equal(health + 25, Player.Statistics.HealthGained);
                        Assert.InRange(int.Parse(Player.GUI.Childs["HealthBackground"].Childs["Health"].Text), Player.Character.Health - 1, Player.Character.Health + 1);
                    })
                    // The keycard opens the second door and is used up; the pair of buttons opens the third.
                    .Then(WalkTo(12f, 5f)).Then(WalkTo(15f, 4.5f)).Then(WalkTo(17f, 4.5f), () => Assert.Empty(Player.Character.Inventory))
                    .Then(WalkTo(21.5f, 2.5f)).Then(() => Opened("DoorC"))
                    .Then(WalkTo(23f, 4.5f)).Then(WalkTo(25f, 4.5f))
                    // The teleport puts the player beyond the wall, from where it walks into the exit.
                    .Then(() => teleport() || Player.Character.GlobalPosition.X > 33f)
                    // A reviving unit carried onto the spawn pad while nobody is dead is kept.
                    .Then(() => true, () => ((Item)Map.Root.TraverseNode("RevivingUnit")).On(Player.Character))
                    .Then(WalkTo(35f, 6.6f, 0.1f)).Then(GameRunner.Frames(10), () => Assert.True(Player.Character.InventoryHas("RevivingUnit")))
                    .Then(() => exit() || Player.Exited)
                    .Then(() => GameRunner.IsCurrent("SinglePlayerCampaignStarter"));
                Assert.Equal(0, runner.Run());
            }
        }
    
        [Fact]
        public void EveryWeaponPickedUpFiresAndSpendsItsAmmoAndTheAmmoPickupsFillIt()
        {
            using (GameRunner runner = new GameRunner())
            {
                int uzi = 0;
                Vector2 left = new Vector2(9f, 7f);
                HashSet<ProjectileLine> lines = new HashSet<ProjectileLine>();
                List<float> sides = new List<float>();
                StartCampaign(runner)
                    // The uzi's inaccuracy spreads its shots to both sides of where it points.
                    .Then(() => true, () => m_pad.Axis(VirtualPad.RightX, Full))
                    .Then(GameRunner.Frames(30), () => m_pad.Axis(VirtualPad.RightTrigger, Full))
                    .Then(() =>
                    {
                        // Forward is up (-Y) turned by the uzi's rotation.
                        Vector2 forward = Vector2.Transform(-Vector2.UnitY, Matrix.CreateRotationZ(Slot(0).GlobalRotation));
                        // HashSet.Add is false for lines already counted, so each visible line is
                        // counted once.
                        foreach (ProjectileLine line in Player.Character.ProjectileLines.Where(line => line.Alpha > 0 && lines.Add(line)))
                        {
                            Vector2 shot = line.End - line.Start;
                            // The 2D cross product's sign tells which side of forward a shot went.
                            sides.Add(forward.X * shot.Y - forward.Y * shot.X);
                        }
                        return sides.Count >= 30;
                    }, () =>
                    {
                        m_pad.Axis(VirtualPad.RightTrigger, Released);
                        Assert.Contains(sides, side => side > 0);
                        Assert.Contains(sides, side => side < 0);
                    })
                    .Then(WalkTo(6f, 2.7f)).Then(WalkTo(7f, 4.5f)).Then(WalkTo(9f, 4.6f), () => uzi = Slot(0).CurrentAmmo)
                    .Then(FightUntilKills(3), () => Assert.True(Slot(0).CurrentAmmo < uzi));
                // B is held while walking on so the shotgun goes into slot 1.
                PickUp(runner, "ShotgunPickup", 12.4f, 8.1f, VirtualPad.B).Then(() => Player.GUI.Childs.Values.Any(text => text.Visible && text.Text == "You got the Shotgun"));
                Fire(runner, VirtualPad.B, 1, WeaponType.Shotgun, left);
                PickUp(runner, "GatlingGunPickup", 12.95f, 8.1f, VirtualPad.Y);
                Fire(runner, VirtualPad.Y, 2, WeaponType.GatlingGun, left);
                PickUp(runner, "TeslaRiflePickup", 13.45f, 8.1f, VirtualPad.X);
                Fire(runner, VirtualPad.X, 3, WeaponType.TeslaRifle, left).Then(() => Player.GUI.Childs["WeaponBackground"].Childs.Count == 4);
                Ammo(runner, "AmmoTeslaRifle200", 13.5f, 7.5f, 3, 200, "AmmoTeslaRifle50", 13f, 7.5f, 3, 50,
                    "AmmoGatlingGun250", 12.5f, 7.5f, 2, 250, "AmmoGatlingGun100", 12f, 7.5f, 2, 100,
                    "AmmoShotgun25", 11.5f, 7.5f, 1, 25, "AmmoShotgun8", 11f, 7.5f, 1, 8,
                    "AmmoUzi100", 10.5f, 7.5f, 0, 100, "AmmoUzi25", 10f, 7.5f, 0, 25);
                // The railgun, rocket launcher and plasma gun take the places of the others, which drop as pickups where the player stands.
                PickUp(runner, "RailgunPickup", 13.7f, 8.05f, VirtualPad.B).Then(() => true, () => Assert.Contains(Map.Root.GetChildListCopy(), o => o is BrutalQuest.Objects.PickUps.Shotgun));
                Fire(runner, VirtualPad.B, 1, WeaponType.Railgun, left);
                PickUp(runner, "RocketLauncherPickup", 15.1f, 8.05f, VirtualPad.X);
                PickUp(runner, "PlasmaGunPickup", 14.4f, 7.95f, VirtualPad.Y);
                Fire(runner, VirtualPad.Y, 2, WeaponType.PlasmaGun, left);
                // These groups are walked only after the railgun, rocket launcher and plasma gun
                // fill slots 1–3, so each slot gets the new weapon's ammo.
                Ammo(runner, "AmmoPlasmaGun50", 15f, 7.5f, 2, 50, "AmmoRailgun15", 14.5f, 7.5f, 1, 15, "AmmoRailgun5", 14f, 7.5f, 1, 5,
                    "AmmoRocketLauncher15", 11f, 8.1f, 3, 15, "AmmoRocketLauncher5", 10.5f, 8.1f, 3, 5, "AmmoPlasmaGun150", 10f, 8.1f, 2, 150);
                // A rocket at the barrel blows it up; the gut ripper is on the right shoulder button.
                Fire(runner.Then(WalkTo(12.5f, 6f)), VirtualPad.X, 3, WeaponType.RocketLauncher, new Vector2(14f, 6f))
                    .Then(() => !Map.Root.GetChildListCopy().Any(o => o is ExplodableProp));
                Fire(runner, VirtualPad.RightShoulder, 4, WeaponType.GutRipper, left);
                // The time limit is longer because this chain is long.
                Assert.Equal(0, runner.Run(180));
            }
        }

        [Fact]
        public void StartPausesThePlayAndADeadPlayerEndsTheRound()
        {
            using (GameRunner runner = new GameRunner())
            {
                Vector2 position = Vector2.Zero;
                XNaN.Screens.Storage.Select select = null;
                // The storage select screen is captured here so its state can be read after the
                // round ends.
                StartCampaign(runner).Then(() => true, () => select = (XNaN.Screens.Storage.Select)Manager.Screen.Get("StorageSelect"))
                    .Then(() => true, () => m_pad.Axis(VirtualPad.LeftX, Full))
                    .Press(() => m_pad, VirtualPad.Start)
                    .Then(GameRunner.Frames(5), () => position = Player.Character.GlobalPosition)
                    .Then(Seconds(1), () => Assert.Equal(position, Player.Character.GlobalPosition))
                    .Press(() => m_pad, VirtualPad.Start)
                    .Then(() => Player.Character.GlobalPosition != position)
                    // Paused, Back held for two seconds kills the player; the round ends in the choice between loading and the highscore.
                    .Press(() => m_pad, VirtualPad.Start)
                    .Then(() => true, () => m_pad.Button(VirtualPad.Back, true))
                    .Then(() => Player.Dead, () => m_pad.Button(VirtualPad.Back, false))
                    .Then(() => GameRunner.IsCurrent("ChooseLoadOrHighscore"), () =>
                    {
                        // The storage fails (its folder is now a file), so removing the save fails at game over.
                        string container = Path.Combine(runner.StorageRoot, "Br00t4l Qwest");
                        Directory.Delete(container, true);
                        File.WriteAllText(container, "");
                    })
                    .Press(() => m_pad, VirtualPad.X)
                    .Then(() => GameRunner.IsCurrent("GameOver") && select.Done == false)
                    // The player cancels the storage prompt: it does not come back.
                    .Press(() => m_pad, VirtualPad.B)
                    .Then(GameRunner.Frames(30), () => Assert.True(select.Done && select.Canceled));
                Assert.Equal(0, runner.Run());
            }
        }
    }
}
