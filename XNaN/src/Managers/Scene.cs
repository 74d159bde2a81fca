/*
 * Keeps a registry of loaded scenes keyed by scene name, tracks which one is active and passes
 * each frame's elapsed time to it. Scenes come from XML, read either as a string through the
 * content pipeline or from a file path; LoadFromXML builds a scene from the root Scene element and
 * registers it. Changing the active scene refreshes the root of both the outgoing and incoming
 * scene trees. The active scene has to be cleared before it can be removed and disposed.
 */
using System;
using System.Collections.Generic;

using System.Xml;

using Microsoft.Xna.Framework;

using XNaN.Scenes;
using XNaN.Objects;

using FarseerGames.FarseerPhysics.Dynamics;

namespace XNaN.Managers
{
    public class Scene
    {
        /// <summary>
        /// Keys are the scene's own Name, so loading two scenes with the same name makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private Dictionary<String, XNaN.Scenes.Scene> m_loadedScenes = new Dictionary<string, Scenes.Scene>();
        private Scenes.Scene m_activeScene;

        private float m_deltaTime = 0;
        /// <summary>
        /// Replaced by the caller's GameTime on every Update.
        /// </summary>
        private GameTime m_gameTime = new GameTime();

        public Dictionary<String, XNaN.Scenes.Scene> LoadedScenes { get { return m_loadedScenes; } }
        public Scenes.Scene ActiveScene { get { return m_activeScene; } }
        public GameTime GameTime { get { return m_gameTime; } }

        public Scene()
        {
        }

        public XNaN.Scenes.Scene LoadFromXML(String mapName, Boolean fromContent)
        {
            XNaN.Scenes.Scene returnScene = null;

            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources that the XML refers to are not fetched while
            // parsing.
            doc.XmlResolver = null;

            // Load xml
            if (fromContent)
                doc.LoadXml(Manager.Content.Game.Load<String>(mapName));
            else
                doc.Load((mapName));

            // Only top-level element nodes are checked, so a Scene element nested deeper is not
            // found.
            foreach (XmlNode node in doc.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    switch (node.Name)
                    {
                        case "Scene":
                            returnScene = new Scenes.Scene(node);
                            break;
                    }
                }
            }

            // Returning the scene also registers it here, so a later SetActiveScene can find it by
            // that name.
            m_loadedScenes.Add(returnScene.Name, returnScene);

            return returnScene;
        }

        /// <summary>
        /// Reads XML the same way as LoadFromXML but returns the root Scene node without building
        /// or registering a scene, or null when the root is not named Scene.
        /// </summary>
        public System.Xml.XmlNode LoadXmlAndGetNode(String path, Boolean fromContent)
        {
            System.Xml.XmlNode returnNode = null;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            // Load xml
            if (fromContent)
                doc.LoadXml(Manager.Content.Game.Load<String>(path));
            else
                doc.Load((path));

            foreach (XmlNode node in doc.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    switch (node.Name)
                    {
                        case "Scene":
                            return node;
                    }
                }
            }

            return returnNode;
        }

        public void ClearActiveScene()
        {
            XNaN.Scenes.Scene tempScene = m_activeScene;
            // The field is nulled before the refresh, so the old tree is refreshed while it is no
            // longer the active scene.
            m_activeScene = null;
            if (tempScene != null)
                tempScene.Root.UpdateChildInfoFromParent();
        }

        public void SetActiveScene(String name)
        {
            // The outgoing scene is refreshed while it is still the active one.
            if (m_activeScene != null && m_activeScene != null)
                m_activeScene.Root.UpdateChildInfoFromParent();

            // An unknown name makes the indexer throw KeyNotFoundException, and the current scene
            // is left in place.
            m_activeScene = m_loadedScenes[name];

            if(m_activeScene != null)
                m_activeScene.Root.UpdateChildInfoFromParent();
        }

        public void RemoveLoadedScene(String name)
        {
            // Unknown names are ignored, and the active scene cannot be removed until it is
            // changed or cleared.
            if(m_loadedScenes.ContainsKey(name) && m_loadedScenes[name] != m_activeScene)
            {
                XNaN.Scenes.Scene tempScene = m_loadedScenes[name];

                // The entry is removed from the registry before Dispose runs.
                m_loadedScenes.Remove(name);
                tempScene.Dispose();
            }
        }

        public void Update(GameTime gameTime)
        {
            m_gameTime = gameTime;
            // Elapsed time is passed on as float seconds, so a 1/60 s frame becomes about 0.0167f.
            m_deltaTime = Convert.ToSingle(gameTime.ElapsedGameTime.TotalSeconds);

            if (m_activeScene != null)
                m_activeScene.Update(m_deltaTime);
        }
    }
}
