/*
 * Drives the game from start through the trial and main menu into two map loads, survival then
 * campaign, and checks what each load produced. StartLoad opens a session for the signed-in gamers
 * and fills in the Load screen; LoadedMap reads the scene kept under "BrutalMap" and gives null
 * until it exists. Each chained step copies counts or object types into locals, which are asserted
 * only after runner.Run returns, so every capture must happen before the next load replaces the
 * map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrutalQuest.Objects;
using BrutalQuest.Objects.Interactive;
using BrutalQuest.Objects.PickUps;
using BrutalQuest.Screens;
using Microsoft.Xna.Framework.GamerServices;
using XNaN;
using XNaN.Objects;
using XNaN.Objects.Network;
using XNaN.Objects.Sound;
using Xunit;

namespace BrutalQuest.Tests
{
    public class MapTests
    {
        /// <summary>
        /// Starts the Load screen with a map name the way SinglePlayerSurvivalMenu and SinglePlayerCampaignStarter do.
        /// </summary>
        private static void StartLoad(string map, GameMode mode)
        {
            // The session has to exist first, because the player built below takes its first local
            // gamer; LocalGamers[0] needs at least one gamer signed in.
            Manager.Session.Create(Gamer.SignedInGamers.ToList());
            Load load = (Load)Manager.Screen.Change("Load");
            load.GameMode = mode;
            load.MapToLoad = map;
            load.Players = new List<Player> { new BrutalPlayer(Manager.Session.NetworkSession.LocalGamers[0], true, false) };
        }

        private static Scenes.Map LoadedMap()
        {
            // Null instead of a missing-key exception, so this can be polled as a step condition
            // until the map appears.
            return Manager.Scene.LoadedScenes.ContainsKey("BrutalMap") ? (Scenes.Map)Manager.Scene.LoadedScenes["BrutalMap"] : null;
        }

        [Fact]
        public void SurvivalAndCampaignMapsLoadTheirObjects()
        {
            using (GameRunner runner = new GameRunner())
            {
                VirtualPad pad = null;
                List<Type> kinds = null;
                int survivalWaves = 0, characters = 0;
                // The pad is created at LoadGame so that it exists before the Trial step presses A
                // on it.
                runner.Then(() => GameRunner.IsCurrent("LoadGame"), () => pad = new VirtualPad())
                      .Then(() => GameRunner.IsCurrent("Trial"), () => pad.Button(VirtualPad.A, true))
                      .Then(() => GameRunner.IsCurrent("MainMenu"), () => { Guide.ShowSignIn(1, false); StartLoad("SurvivalRooms", GameMode.Survival); })
                      .Then(() => LoadedMap() != null, () =>
                      {
                          // Read now, while the survival map is still loaded; the campaign load
                          // below replaces it.
                          survivalWaves = LoadedMap().ConnectedSpawners.Count;
                          // Disconnected before returning to the menu, because StartLoad opens a
                          // fresh session for the campaign.
                          Manager.Session.Disconnect();
                          Manager.Screen.Change("MainMenu");
                          StartLoad("E1M1SP", GameMode.Campaign);
                      })
                      .Then(() => GameRunner.IsCurrent("InGame"), () =>
                      {
                          // Only the root's direct children are typed, taken from a copy of the
                          // child list.
                          kinds = LoadedMap().Root.GetChildListCopy().Select(o => o.GetType()).ToList();
                          characters = LoadedMap().Characters.Count;
                      });
                Assert.Equal(0, runner.Run());
                Assert.Equal(6, survivalWaves);
                Assert.Equal(1, characters);
                // Each type only needs to appear once among the root's children; duplicates and
                // extra types don't affect Contains.
                foreach (Type kind in new[] { typeof(TileMap), typeof(Door), typeof(Button), typeof(DependentButton), typeof(Item), typeof(CollisionTrigger),
                    typeof(Teleport), typeof(SpawnPad), typeof(Exit), typeof(Prop), typeof(ExplodableProp), typeof(AmmoUzi25), typeof(Health50),
                    typeof(RocketLauncher), typeof(SpriteObject), typeof(SoundEmitter) })
                {
                    Assert.Contains(kind, kinds);
                }
            }
        }
    }
}
