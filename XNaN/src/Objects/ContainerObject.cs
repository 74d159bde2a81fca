using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml;
using XNaN.Objects.Collision;
using XNaN.Scenes;

namespace XNaN.Objects
{
    /// <summary>
    /// Node of the object tree. Objects refer to each other by Id, an index into Manager.Objects,
    /// not by reference; the Id is -1 after Dispose.
    /// </summary>
    public class ContainerObject
    {
        private string m_name = "Untitled";
        private List<int> m_childrenToBeRemoved = new List<int>();

        private int m_childDepth;
        private List<int> m_children = new List<int>();
        private XNaN.Scenes.Scene m_scene;
        internal int Id = -1;
        private int m_parent = -1;
        private List<string> m_attributes = new List<string>();
        private bool m_isChild;
        private bool m_isInUpdate;
        private bool m_isRemoveable = true;
        private bool m_isSaveable = true;
        private bool m_isSearchable = true;
        private bool m_isChainDisposable = true;

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        public ContainerObject Parent
        {
            get
            {
                return Manager.Objects[m_parent];
            }
        }

        public int ChildDepth
        {
            get
            {
                return m_childDepth;
            }
        }

        public List<string> Attributes
        {
            get
            {
                return m_attributes;
            }
        }

        public Scene Scene
        {
            get
            {
                return m_scene;
            }
        }
        public bool IsChild
        {
            get
            {
                return m_isChild;
            }
        }

        public bool IsInSceneTree
        {
            get
            {
                return m_scene != null;
            }
        }

        public bool IsInActiveScene
        {
            get
            {
                return (m_scene != null && Manager.Scene.ActiveScene == m_scene);
            }
        }

        public bool IsSearchable
        {
            get
            {
                return m_isSearchable;
            }
            set
            {
                m_isSearchable = value;
            }
        }

        public int ChildCount
        {
            get
            {
                return m_children.Count;
            }
        }

        internal bool IsRemovable
        {
            get
            {
                return m_isRemoveable;
            }
            set
            {
                m_isRemoveable = value;
            }
        }

        public bool IsSaveable
        {
            get
            {
                return m_isSaveable;
            }
            set
            {
                m_isSaveable = value;
            }
        }

        internal List<int> Children
        {
            get
            {
                return m_children;
            }
        }

        public bool IsChainDisposable
        {
            get
            {
                return m_isChainDisposable;
            }
            set
            {
                m_isChainDisposable = value;
            }
        }

        /// <summary>
        /// Constructs a new container object.
        /// </summary>
        public ContainerObject()
        {
            Id = Manager.ObjectAdd(this);
        }

        /// <summary>
        /// Create an object based on an XML node.
        /// </summary>
        /// <param name="node">XML node</param>
        public ContainerObject(XmlNode node)
        {
            // The Id is registered before the children are read so that AddChild can store it as
            // their parent. Unknown attributes and elements are ignored.
            Id = Manager.ObjectAdd(this);

            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Name":
                        m_name = attribute.Value;
                        break;
                }
            }

            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Children":
                        CreateChildren(childNode);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the children from the XML node.
        /// </summary>
        /// <param name="node">XML node</param>
        private void CreateChildren(XmlNode node)
        {
            ContainerObject newObject;
            foreach (XmlNode childNode in node.ChildNodes)
            {
                newObject = Scene.LoadingScene.CreateObject(childNode.Name, childNode);
                if (newObject != null)
                {
                    AddChild(newObject);
                }
            }
        }

        /// <summary>
        /// Add a child to the object. Object will be removed from its previous parent if
        /// it had one.
        /// </summary>
        /// <param name="child">Child object to add.</param>
        public void AddChild(ContainerObject child)
        {
            // IsChild is only refreshed by UpdateChildInfoFromParent, so an object queued for
            // removal still counts as a child until its parent's Update finishes.
            if (!child.IsChild)
            {
                m_children.Add(child.Id);
                // m_parent must be set before SetScene, whose depth and IsChild refresh read it;
                // this applies even when this object has no scene.
                child.m_parent = Id;
                child.SetScene(m_scene);
            }
            else
            {
                throw new Exception("Objects is already a child");
            }
        }

        /// <summary>
        /// Add a child to the object based on its Id object reference.
        /// </summary>
        /// <param name="childId">Object reference number</param>
        public void AddChild(int childId)
        {
            if (!Manager.Objects[childId].IsChild)
            {
                m_children.Add(childId);
                Manager.Objects[childId].m_parent = Id;
                Manager.Objects[childId].SetScene(m_scene);
            }
            else
            {
                throw new Exception("Objects is already a child");
            }
        }

        /// <summary>
        /// Removes a child object.
        /// </summary>
        /// <param name="child">Object to remove.</param>
        public void RemoveChild(ContainerObject child)
        {
            // Calls that fail any of these tests are ignored silently. Non-removable children stay
            // attached.
            if ((child.IsChild)
                   && (child.m_parent == Id)
                   && (m_children.Contains(child.Id))
                   && (child.IsRemovable))
            {
                // During Update or Dispose the child stays linked and is detached once the loop
                // ends.
                if (m_isInUpdate)
                {
                    m_childrenToBeRemoved.Add(child.Id);
                }
                else
                {
                    child.m_parent = -1;
                    child.SetScene(null);
                    m_children.Remove(child.Id);
                }
            }
        }

        /// <summary>
        /// Determines if the obeject has a specific child.
        /// </summary>
        /// <param name="child">Child to check</param>
        /// <returns>True if the object is a child.</returns>
        public bool HasChild(ContainerObject child)
        {
            if (m_children.Contains(child.Id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes all children from the object, the non removable children are orphaned.
        /// </summary>
        public void RemoveAllChildren()
        {
            // Non-removable children are kept in their original order.
            List<int> nonRemovables = new List<int>();
            for (int i = 0; i < m_children.Count; i++)
            {
                if (Manager.Objects[m_children[i]].IsRemovable)
                {
                    Manager.Objects[m_children[i]].m_parent = -1;
                    Manager.Objects[m_children[i]].SetScene(null);
                }
                else
                {
                    nonRemovables.Add(m_children[i]);
                }
            }
            m_children.Clear();

            for (int i = 0; i < nonRemovables.Count; i++)
            {
                m_children.Add(nonRemovables[i]);
            }
            nonRemovables.Clear();
        }

        /// <summary>
        /// Removes this object from its parent.
        /// </summary>
        public void RemoveFromParent()
        {
            if (m_parent != -1)
            {
                Manager.Objects[m_parent].RemoveChild(this);
            }
        }

        /// <summary>
        /// Returns a list object of the current children. If this object is modified the objects children
        /// will not be affected, the object will need to be constantly refreshed to maintain updated children.
        /// </summary>
        /// <returns></returns>
        public List<ContainerObject> GetChildListCopy()
        {
            List<ContainerObject> returningList = new List<ContainerObject>();

            // Non-removable children are left out of the copy.
            for (int i = 0; i < m_children.Count; i++)
            {
                if (Manager.Objects[m_children[i]].IsRemovable)
                {
                    returningList.Add(Manager.Objects[m_children[i]]);
                }
            }

            return returningList;
        }

        /// <summary>
        /// Updates the object.
        /// </summary>
        /// <param name="deltaTime">The time passed in seconds since the last update.</param>
        public virtual void Update(float deltaTime)
        {
            // While the flag is set, RemoveChild only queues ids, so children may detach
            // themselves or siblings during their own Update without shifting this list. The
            // cached count means children added during the loop are first updated next frame.
            m_isInUpdate = true;
            for (int i = 0, mcount = m_children.Count; i < mcount; i++)
            {
                if (Manager.Objects[m_children[i]] != null)
                {
                    Manager.Objects[m_children[i]].Update(deltaTime);
                }
            }
            m_isInUpdate = false;
            for (int i = m_childrenToBeRemoved.Count - 1; i >= 0; i--)
            {
                // A child disposed during its Update has already cleared its slot, so only its id
                // is dropped from the list.
                if (Manager.Objects[m_childrenToBeRemoved[i]] != null)
                {
                    Manager.Objects[m_childrenToBeRemoved[i]].m_parent = -1;
                    Manager.Objects[m_childrenToBeRemoved[i]].SetScene(null);
                }
                m_children.Remove(m_childrenToBeRemoved[i]);
            }
            m_childrenToBeRemoved.Clear();
        }

        /// <summary>
        /// Gets the reference to a object via a string path.
        /// </summary>
        /// <param name="path">Path string</param>
        /// <returns>Reference to object.</returns>
        public virtual ContainerObject TraverseNode(string path)
        {
            //Save this as a local value to reduce on repetitive calls to the m_children
            //property.
            int childrenCount = m_children.Count;

            //Check if the path contains more objects in the path.
            if (path.Contains("."))
            {
                // Only the first segment is handled at this level and the rest is passed down. For
                // example, "Parent.Ship.Gun" moves to the parent, which then resolves "Ship.Gun".
                string[] names = path.Split('.');

                //Check for special codes in the string. (Parent, Root)
                switch (names[0])
                {
                    case "Parent":
                        return Manager.Objects[m_parent].TraverseNode(path.Substring(path.IndexOf('.') + 1));
                    case "Root":
                        return Scene.Root.TraverseNode(path.Substring(path.IndexOf('.') + 1));
                }

                //Loop through all the children to find an object.
                for (int i = 0; i < childrenCount; i++)
                {
                    //Check the name of the current object. If matched then start
                    //a new search with this object and the new path.
                    //NOTE: The object MUST be added to the m_children for this node.
                    if (Manager.Objects[m_children[i]] != null
                        && names[0] == Manager.Objects[m_children[i]].Name)
                    {
                        return Manager.Objects[m_children[i]]
                        .TraverseNode(path.Substring(path.IndexOf('.') + 1));
                    }
                }
            }
            else
            {
                switch (path)
                {
                    case "Parent":
                        return Manager.Objects[m_parent];
                    case "Root":
                        return Scene.Root;
                }

                for (int i = 0; i < childrenCount; i++)
                {
                    if (Manager.Objects[m_children[i]] != null
                        && path == Manager.Objects[m_children[i]].Name)
                    {
                        return Manager.Objects[m_children[i]];
                    }
                }
            }
            // Any name that matches nothing throws instead of returning null.
            throw new Exception("Path to object was incorret:\n" + path);
        }

        /// <summary>
        /// Determines if the object has a specific attribute.
        /// </summary>
        /// <param name="attribute">Attribute to check.</param>
        /// <returns>True if the object has the attribute.</returns>
        public bool CheckAttribute(string attribute)
        {
            foreach (string s in Attributes)
            {
                if (s == attribute)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a list of objects with a specific attribute.
        /// </summary>
        /// <param name="attribute">Attribute to search for.</param>
        /// <param name="returningObjects">List to return the done list to.</param>
        public void GetObjectsWithAttribute(
            string attribute,
            ref List<ContainerObject> returningObjects)
        {
            for (int i = 0, mcount = m_children.Count; i < mcount; i++)
            {
                // Matches are added depth-first, with each child listed before its own
                // descendants.
                if (Manager.Objects[m_children[i]].CheckAttribute(attribute))
                {
                    returningObjects.Add(Manager.Objects[m_children[i]]);
                }
                Manager.Objects[m_children[i]].GetObjectsWithAttribute(attribute, ref  returningObjects);
            }
        }
        protected virtual void AddedToScene()
        {
        }
        protected virtual void RemovedFromScene()
        {
            m_scene = null;
        }

        /// <summary>
        /// Performs a Hit Test in the scene. Coordinates are based on world space.
        /// </summary>
        /// <param name="position">Position to check.</param>
        /// <returns>Returns null if collision is not detected, returns an object if it is.</returns>
        public virtual HitTestResult HitTest(ref Vector2 position, HitTestDirection direction)
        {
            HitTestResult finding = null;
            // Depth-first in child order, returning the first hit. A plain container has no shape
            // of its own and only forwards the test.
            for (int i = 0, mcount = m_children.Count; i < mcount; i++)
            {
                if ((finding = Manager.Objects[m_children[i]].HitTest(ref position, direction)) != null)
                {
                    return finding;
                }
            }
            return null;
        }

        /// <summary>
        /// Performs a Hit Test in the scene. Coordinates are based on world space.
        /// </summary>
        /// <param name="positions">Positions to check.</param>
        /// <returns>Returns null if collision is not detected, returns an object if it is.</returns>
        public virtual HitTestResult HitTest(ref Vector2[] positions, HitTestDirection direction)
        {
            HitTestResult finding = null;
            for (int i = 0, mcount = m_children.Count; i < mcount; i++)
            {
                if ((finding = Manager.Objects[m_children[i]].HitTest(ref positions, direction)) != null)
                {
                    return finding;
                }
            }

            return null;
        }

        /// <summary>
        /// Saves the object to an XML file.
        /// </summary>
        /// <param name="writer">XML format</param>
        /// <param name="begin">To begin an XML node---should be true</param>
        public virtual void Save(XmlWriter writer, bool begin)
        {
            if (begin)
            {
                writer.WriteStartElement("ContainerObject");
            }
            if (Name != "Root")
            {
                writer.WriteAttributeString("Name", m_name);
            }

            // If no child is saveable, an empty Children element is still written, which loads
            // back as no children.
            if (m_children.Count > 0)
            {
                writer.WriteStartElement("Children");
                for (int i = 0, mcount = m_children.Count; i < mcount; i++)
                {
                    if (Manager.Objects[m_children[i]].IsSaveable)
                    {
                        Manager.Objects[m_children[i]].Save(writer, true);
                    }
                }

                writer.WriteEndElement();
            }

            if (begin)
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Sets the scene of the parent to the child. This will recursively call all object connected to
        /// this object.
        /// </summary>
        /// <param name="scene"></param>
        internal void SetScene(Scene scene)
        {
            // Passing the current scene again runs no hooks, but UpdateChildInfoFromParent still
            // runs, so depth and child state are refreshed after a parent change.
            if (m_scene == null && scene != null)
            {
                m_scene = scene;
                AddedToScene();
            }
            else if (m_scene != null && scene == null)
            {
                // The base RemovedFromScene clears m_scene; an override that does not call it
                // leaves the object attached to the old scene.
                RemovedFromScene();
            }
            else if (m_scene != null && scene != null && m_scene != scene)
            {
                RemovedFromScene();
                m_scene = scene;
                AddedToScene();
            }

            UpdateChildInfoFromParent();
        }

        /// <summary>
        /// When a object is moved in the the tree the depth changes. This will recursively
        /// call down the tree. It would be much faster to connect objects into the tree
        /// before adding them to a scene.
        /// </summary>
        internal void UpdateChildInfoFromParent()
        {
            // Relies on the parent's depth being current, which holds because parents always push
            // to children. For example, a child of a depth-2 object gets depth 3; an object with
            // no parent gets 0.
            if (m_parent != -1)
            {
                m_childDepth = Manager.Objects[m_parent].m_childDepth + 1;
                m_isChild = true;
            }
            else
            {
                m_childDepth = 0;
                m_isChild = false;
            }

            // These checks read IsChild and the scene, so they must run after the fields above are
            // set.
            if (this is DrawableObject)
            {
                (this as DrawableObject).CheckShouldDraw();
            }

            if (this is TransformObject)
            {
                (this as TransformObject).CheckCollisionEnabled();
            }

            if (this is Objects.Sound.SoundListener)
            {
                (this as Objects.Sound.SoundListener).CheckListenerEnabled();
            }

            if (this is Objects.Sound.SoundEmitter)
            {
                (this as Objects.Sound.SoundEmitter).CheckEmitterEnabled();
            }

            // Recurses through SetScene, so every call costs the size of the whole subtree.
            for (int i = 0, mcount = m_children.Count; i < mcount; i++)
            {
                Manager.Objects[m_children[i]].SetScene(m_scene);
            }
        }

        /// <summary>
        /// Remove this object from the object tree.
        /// </summary>
        public virtual void Dispose()
        {
            int childrenCount = m_children.Count;

            // The flag defers RemoveChild calls made during this loop, both for kept children and
            // from each disposed child's own RemoveFromParent, so m_children is not resized while
            // it is indexed.
            m_isInUpdate = true;
            for (int i = 0; i < childrenCount; i++)
            {
                if (Manager.Objects[m_children[i]].IsChainDisposable)
                {
                    Manager.Objects[m_children[i]].Dispose();
                }
                else
                {
                    RemoveChild(Manager.Objects[m_children[i]]);
                }
            }
            m_isInUpdate = false;

            m_children.Clear();

            // Ids queued by children that disposed themselves now map to null and are skipped;
            // only the kept, non-chain-disposable children are orphaned here.
            for (int i = m_childrenToBeRemoved.Count - 1; i >= 0; i--)
            {
                if (Manager.Objects[m_childrenToBeRemoved[i]] != null)
                {
                    Manager.Objects[m_childrenToBeRemoved[i]].m_parent = -1;
                    Manager.Objects[m_childrenToBeRemoved[i]].SetScene(null);
                }
            }
            m_childrenToBeRemoved.Clear();

            // The flag is forced on so that RemoveFromParent below is not refused by the parent's
            // RemoveChild, which ignores non-removable children; disposal therefore detaches every
            // object.
            if (!m_isRemoveable)
            {
                m_isRemoveable = true;
            }

            RemoveFromParent();

            //Clear the attribute List.
            m_attributes.Clear();

            Manager.Objects[Id] = null;
            Id = -1;
        }
    }
}
