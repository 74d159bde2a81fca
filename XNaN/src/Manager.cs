/*
 * Holds the engine's shared services as static singletons. Initialize builds each built-in manager
 * from the XNA Game, the read-only properties then hand them out, and Update records the frame's
 * GameTime for later reads. It also keeps the global Objects list and a counter that hands out
 * object ids. Custom managers can be registered and fetched by name through Add and Get.
 * Initialize must run before any other member is used, because every manager field and the custom
 * dictionary stay null until then.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace XNaN
{
    public static class Manager
    {
        private static GameTime sm_gameTime = null;

        private static Game sm_game = null;

        private static Managers.Graphic sm_graphic = null;

        private static Managers.Content sm_content = null;

        private static Managers.Camera sm_camera = null;

        private static Managers.Sprite sm_sprite = null;

        private static Managers.Scene sm_scene = null;

        private static Managers.Input sm_input = null;

        private static Managers.GUI sm_gui = null;

        private static Managers.Storage sm_storage = null;

        private static Managers.Tile sm_tile = null;

        private static Managers.Particle sm_particle = null;

        private static Managers.Sound sm_sound = null;

        private static Managers.Session sm_session = null;

        private static Managers.Screen sm_screen = null;

        private static Managers.Collision sm_collision = null;

        private static Dictionary<string, object> sm_customManagers = null;

        /// <summary>
        /// Returns the current counter and then advances it, so successive calls yield 0, 1, 2 and
        /// so on. ObjectAdd advances the same counter.
        /// </summary>
        internal static int NextObjectId()
        {
            return sm_currentObjectId++;
        }

        /// <summary>
        /// The next id to be handed out, shared by NextObjectId, ObjectAdd and
        /// RemoveNullObjectsAtEnd.
        /// </summary>
        private static int sm_currentObjectId = 0;
        /// <summary>
        /// Registry of container objects that other code indexes by id, such as the listener ids
        /// SoundEmitter.Play reads from Manager.Sound.ActiveListeners.
        /// </summary>
        internal static List<Objects.ContainerObject> Objects = new List<Objects.ContainerObject>();
        /// <summary>
        /// Appends the object and returns the counter value from before the increment. When the
        /// counter equals Objects.Count beforehand, the returned id is the index where the object
        /// was stored.
        /// </summary>
        internal static int ObjectAdd(Objects.ContainerObject objectToAdd)
        {
            Objects.Add(objectToAdd);
            return sm_currentObjectId++;
        }
        /// <summary>
        /// Trims trailing null slots and resets the counter to the new length, so later ids
        /// continue from the end of the list. For example, [a, b, null, null] becomes [a, b] and
        /// the next id is 2. Nulls in the middle are kept, so earlier indices do not shift.
        /// </summary>
        public static void RemoveNullObjectsAtEnd()
        {
            while (Objects.Count > 0 && Objects[Objects.Count - 1] == null)
            {
                Objects.RemoveAt(Objects.Count - 1);
            }
            sm_currentObjectId = Objects.Count;
        }

        public static GameTime GameTime
        {
            get { return sm_gameTime; }
        }

        public static Game Game
        {
            get { return sm_game; }
        }

        public static Managers.Graphic Graphic
        {
            get { return sm_graphic; }
        }

        public static Managers.Content Content
        {
            get { return sm_content; }
        }

        public static Managers.Camera Camera
        {
            get { return sm_camera; }
        }

        public static Managers.Sprite Sprite
        {
            get { return sm_sprite; }
        }

        public static Managers.Scene Scene
        {
            get { return sm_scene; }
        }

        public static Managers.Input Input
        {
            get { return sm_input; }
        }

        public static Managers.GUI GUI
        {
            get { return sm_gui; }
        }

        public static Managers.Storage Storage
        {
            get { return sm_storage; }
        }

        public static Managers.Tile Tile
        {
            get { return sm_tile; }
        }

        public static Managers.Particle Particle
        {
            get { return sm_particle; }
        }

        public static Managers.Sound Sound
        {
            get { return sm_sound; }
        }

        public static Managers.Session Session
        {
            get { return sm_session; }
        }

        public static Managers.Screen Screen
        {
            get { return sm_screen; }
        }

        public static Managers.Collision Collision
        {
            get { return sm_collision; }
        }

        /// <summary>
        /// Camera, GUI and Screen each need their Initialize call right after construction. The
        /// engine ContentManager shares the game's service provider but loads from the XNaNContent
        /// root, while Content.Game reuses the game's own ContentManager.
        /// </summary>
        public static void Initialize(Game game)
        {
            sm_game = game;

            sm_content = new Managers.Content();
            sm_content.Engine = new ContentManager(game.Services, "XNaNContent");
            sm_content.Game = game.Content;

            sm_sprite = new Managers.Sprite();

            sm_graphic = new Managers.Graphic(game.GraphicsDevice);
            sm_camera = new Managers.Camera();
            sm_camera.Initialize();

            sm_scene = new Managers.Scene();

            sm_input = new Managers.Input();
            sm_gui = new Managers.GUI();
            sm_gui.Initialize();

            sm_storage = new Managers.Storage();

            sm_tile = new Managers.Tile();

            sm_particle = new Managers.Particle();

            sm_sound = new Managers.Sound();

            sm_session = new Managers.Session();

            sm_screen = new Managers.Screen();
            sm_screen.Initialize();

            sm_collision = new Managers.Collision();

            sm_customManagers = new Dictionary<string, object>();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate name, and the dictionary is null
        /// until Initialize has run.
        /// </summary>
        public static void Add(string name, CustomManager manager)
        {
            sm_customManagers.Add(name, manager);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name and InvalidCastException when T does not
        /// match the stored manager.
        /// </summary>
        public static T Get<T>(string name)
        {
            return (T)sm_customManagers[name];
        }

        /// <summary>
        /// Only stores the time, so call it once per frame to keep GameTime current.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            sm_gameTime = gameTime;
        }
    }
}
