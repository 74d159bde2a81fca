/*
 * Holds one scene: a root TransformObject tree with a fixed particle container child, plus a
 * waypoint graph with nearest-waypoint lookup and A* path search. It also keeps polygon hulls from
 * which 2D shadow quads are built for a light. A scene is built empty or from a Scene XML element.
 * Waypoints and hulls come from child elements, and the object tree is read from the same node by
 * TransformObject. Save writes the same layout back. The particle container is added after loading
 * and marked unsaveable, so it is recreated on every construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using XNaN.Objects;
using System.Xml;
using XNaN.Objects._3D;
using DirectionalLight = XNaN.Objects._3D.DirectionalLight;
using Microsoft.Xna.Framework.Graphics;

namespace XNaN.Scenes
{
    public class Scene
    {
        #region members

        TransformObject m_root;

        string m_name = "Untitled";

        /// <summary>
        /// Child of the root that cannot be removed or saved; Dispose sets this reference to null.
        /// </summary>
        ContainerObject m_particleContainer = new ContainerObject();

        /// <summary>
        /// Neighbour links are references between entries but are stored in XML as indices into
        /// this list, so its order matters for saving and loading.
        /// </summary>
        List<Waypoint> m_waypoints = new List<Waypoint>();

        bool m_renderWaypoints = false;

        /// <summary>
        /// Set to the scene being built only while the XML constructor runs, then reset to null.
        /// </summary>
        public static Scene LoadingScene;

        DirectionalLight m_globalDirectionalLight = new DirectionalLight();
        Vector3 m_ambient = new Vector3(0.1f, 0.1f, 0.1f);

        /// <summary>
        /// Each inner list is one closed polygon in point order; the last point joins the first.
        /// </summary>
        List<List<Vector2>> m_globalShadowHulls = new List<List<Vector2>>();

        #endregion

        #region properties

        public TransformObject Root
        {
            get { return m_root; }
            set { m_root = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public List<Waypoint> Waypoints
        {
            get { return m_waypoints; }
        }

        public bool RenderWaypoints
        {
            get { return m_renderWaypoints; }
            set { m_renderWaypoints = value; }
        }

        public ContainerObject ParticleContainer
        { 
            get { return m_particleContainer; }
        }

        public DirectionalLight GlobalDirectionalLight
        {
            get { return m_globalDirectionalLight; }
            set { m_globalDirectionalLight = value; }
        }

        public Vector3 Ambient
        {
            get { return m_ambient; }
            set { m_ambient = value; }
        }

        public List<List<Vector2>> GlobalShadowHulls
        {
            get { return m_globalShadowHulls; }
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// SetScene ties the root to this scene before the particle container is added as its
        /// child.
        /// </summary>
        public Scene()
        {
            m_root = new TransformObject();
            m_root.Name = "Root";
            m_root.SetScene(this);

            m_particleContainer.Name = "ParticleContainer";
            m_particleContainer.IsRemovable = false;
            m_particleContainer.IsSaveable = false;
            m_root.AddChild(m_particleContainer);
        }

        public Scene(XmlNode node)
        {
            // Exposed through LoadingScene until the end of this constructor.
            LoadingScene = this;

            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Name":
                        {
                            m_name = attribute.Value;
                            break;
                        }
                }
            }

            // Waypoints and shadow hulls are read from their child elements before the object
            // tree; other child elements are left to TransformObject.
            foreach (XmlNode sceneNode in node.ChildNodes)
            {
                if (sceneNode.NodeType == XmlNodeType.Element)
                {
                    switch (sceneNode.Name)
                    {
                        case "Waypoints": { CreateWaypoints(sceneNode); break; }
                        case "GlobalShadowHulls": { CreateGlobalShadowHulls(sceneNode); break; }
                    }
                }
            }

            // The root is read from the scene node itself, matching Save, which writes the root's
            // content with begin false inside the Scene element.
            m_root = new TransformObject(node);
            m_root.Name = "Root";
            m_root.SetScene(this);

            // Added after loading, so the particle container is never taken from the file.
            m_particleContainer.Name = "ParticleContainer";
            m_particleContainer.IsRemovable = false;
            m_particleContainer.IsSaveable = false;
            m_root.AddChild(m_particleContainer);

            LoadingScene = null;
        }

        /// <summary>
        /// Creates the waypoints
        /// </summary>
        /// <param name="waypointsNode"></param>
        private void CreateWaypoints(XmlNode waypointsNode)
        {
            // Neighbour lists are kept as raw strings until every waypoint exists, so an index may
            // point at a waypoint defined later in the file.
            List<string> indexList = new List<string>();

            foreach (XmlNode waypointNode in waypointsNode.ChildNodes)
            {
                if (waypointNode.Name == "Waypoint")
                {
                    Waypoint waypoint = new Waypoint();
                    Vector2 position = Vector2.Zero;
                    string neighbours = "";

                    foreach (XmlAttribute attribute in waypointNode.Attributes)
                    {
                        switch (attribute.Name)
                        {
                            // A missing X or Y stays 0; numbers use the invariant culture,
                            // matching Save.
                            case "X": { position.X = Convert.ToSingle(attribute.Value, CultureInfo.InvariantCulture); break; }
                            case "Y": { position.Y = Convert.ToSingle(attribute.Value, CultureInfo.InvariantCulture); break; }
                            case "Neighbours": { neighbours = attribute.Value; break; }
                        }
                    }

                    waypoint.Position = position;
                    m_waypoints.Add(waypoint);
                    indexList.Add(neighbours);
                }
            }

            // Second pass: indices refer to positions in m_waypoints, e.g. "0,2" links to the
            // first and third waypoints. Links are one-way; each waypoint lists its own
            // neighbours.
            for (int i = 0; i < m_waypoints.Count; i++)
            {
                if (indexList[i].Length > 0)
                {
                    if (indexList[i].Contains(","))
                    {
                        string[] splitArray = indexList[i].Split(',');

                        foreach (string str in splitArray)
                        {
                            m_waypoints[i].Neighbours.Add(m_waypoints[int.Parse(str)]);
                        }
                    }
                    else
                    {
                        // A single index has no comma and is parsed whole.
                        m_waypoints[i].Neighbours.Add(m_waypoints[int.Parse(indexList[i])]);
                    }
                }
            }
        }

        /// <summary>
        /// Each Hull element becomes one polygon, in document order.
        /// </summary>
        private void CreateGlobalShadowHulls(XmlNode node)
        {
            foreach (XmlNode hullNode in node.ChildNodes)
            {
                if (hullNode.Name == "Hull")
                {
                    List<Vector2> hullPoints = new List<Vector2>();

                    // Declared outside the point loop, so a Point missing X or Y keeps that
                    // coordinate from the previous point.
                    Vector2 point = Vector2.Zero;
                    foreach (XmlNode pointNode in hullNode.ChildNodes)
                    {
                        if (pointNode.Name == "Point")
                        {
                            foreach (XmlAttribute attribute in pointNode.Attributes)
                            {
                                switch (attribute.Name)
                                {
                                    case "X": { point.X = Convert.ToSingle(attribute.Value, CultureInfo.InvariantCulture); break; }
                                    case "Y": { point.Y = Convert.ToSingle(attribute.Value, CultureInfo.InvariantCulture); break; }
                                }
                            }
                            hullPoints.Add(point);
                        }
                    }
                    m_globalShadowHulls.Add(hullPoints);
                }
            }
        }

        /// <summary>
        /// Maps an element name to a new object read from the node. MapObject and Decoration share
        /// the TransformObject and SpriteObject cases. Unknown names return null, and subclasses
        /// can override this.
        /// </summary>
        public virtual ContainerObject CreateObject(string name, XmlNode node)
        {
            switch (name)
            {
                case "ContainerObject":     return new ContainerObject(node);
                case "TransformObject":
                case "MapObject":           return new TransformObject(node);
                case "SpriteObject":
                case "Decoration":          return new SpriteObject(node);
                case "TileMap":             return new TileMap(node);
                case "SoundEmitter":        return new XNaN.Objects.Sound.SoundEmitter(node);
                case "TextObject":          return new TextObject(node);
            }
            return null;
        }

        /// <summary>
        /// Returns the closest waypoint from a position
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Waypoint GetClosestWaypoint(Vector2 position)
        {
            // Compares squared distances. The starting 100 never limits the result, because the
            // first waypoint is always taken. Ties keep the earlier waypoint, and an empty list
            // gives null.
            Waypoint closestWaypoint = null;
            float closestDistance = 100.0f;
            float currentDistance;

            foreach (Waypoint waypoint in m_waypoints)
            {
                currentDistance = (waypoint.Position - position).LengthSquared();
                if (closestWaypoint == null || closestDistance > currentDistance)
                {
                    closestDistance = currentDistance;
                    closestWaypoint = waypoint;
                }
            }

            return closestWaypoint;
        }

        /// <summary>
        /// A* over the waypoint graph, using linear scans in place of a priority queue. Edge cost
        /// and estimate are both straight-line distances. Returns the waypoints after startPoint up
        /// to and including endPoint, or null when endPoint is unreachable or equals startPoint.
        /// </summary>
        public LinkedList<Waypoint> GetAStarPath(Waypoint startPoint, Waypoint endPoint)
        {
            LinkedList<AStarNode> openList = new LinkedList<AStarNode>();
            List<AStarNode> closedList = new List<AStarNode>();

            // The start node keeps all costs at zero and has no parent.
            AStarNode startNode = new AStarNode(startPoint, null);

            openList.AddLast(startNode);

            while (openList.Count > 0)
            {
                AStarNode lowestFCostNode = null;
                // Ties keep the node added first.
                foreach (AStarNode node in openList)
                {
                    if (lowestFCostNode == null)
                    {
                        lowestFCostNode = node;
                    }
                    // Lower node than the known lowest f cost node
                    else if (node.TotalCost < lowestFCostNode.TotalCost)
                    {
                        lowestFCostNode = node;
                    }
                }

                // Path has been found
                if (lowestFCostNode.Waypoint == endPoint)
                {
                    LinkedList<Waypoint> path = new LinkedList<Waypoint>();

                    AStarNode node = lowestFCostNode;

                    // Walking parents stops at the start node, whose Parent is null, so the start
                    // waypoint is not part of the path.
                    while (node.Parent != null)
                    {
                        path.AddFirst(node.Waypoint);
                        node = node.Parent;
                    }

                    openList.Clear();
                    closedList.Clear();

                    // Only happens when startPoint is endPoint.
                    if (path.Count == 0)
                    {
                        return null;
                    }

                    return path;
                }

                openList.Remove(lowestFCostNode);
                closedList.Add(lowestFCostNode);

                Waypoint currentWaypoint = lowestFCostNode.Waypoint;

                foreach (Waypoint waypoint in currentWaypoint.Neighbours)
                {
                    bool skip = false;
                    // A neighbour already open is re-parented if reaching it through the current
                    // node is shorter; its EndCost stays as computed when it was added.
                    foreach (AStarNode openNode in openList)
                    {
                        if (openNode.Waypoint == waypoint)
                        {
                            float startCost = lowestFCostNode.StartCost + (lowestFCostNode.Waypoint.Position - waypoint.Position).Length();
                            if (startCost < openNode.StartCost)
                            {
                                openNode.Parent = lowestFCostNode;
                                openNode.StartCost = startCost;
                                openNode.TotalCost = startCost + openNode.EndCost;
                            }
                            skip = true;
                            break;
                        }
                    }

                    if (skip == false)
                    {
                        // Closed waypoints are never reopened.
                        foreach (AStarNode closedNode in closedList)
                        {
                            if (closedNode.Waypoint == waypoint)
                            {
                                skip = true;
                                break;
                            }
                        }

                        if (skip == false)
                        {
                            AStarNode aStarNode = new AStarNode(waypoint, lowestFCostNode);

                            // Example: current node at (0,0) with StartCost 0, neighbour at (3,4),
                            // end at (6,8) give StartCost 5, EndCost 5, TotalCost 10.
                            aStarNode.StartCost = lowestFCostNode.StartCost + (lowestFCostNode.Waypoint.Position - aStarNode.Waypoint.Position).Length();
                            aStarNode.EndCost = (endPoint.Position - aStarNode.Waypoint.Position).Length();
                            aStarNode.TotalCost = aStarNode.StartCost + aStarNode.EndCost;

                            openList.AddLast(aStarNode);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Recursively appends each searchable TransformObject in the subtree that lies within
        /// range of position; a non-searchable node hides its whole subtree. Only nodes with
        /// ChildDepth above 0 are tested. Children are IDs resolved through Manager.Objects.
        /// </summary>
        public void GetObjectsInRange(ref List<TransformObject> foundObjectsList, ContainerObject nodeToSearch, Vector2 position, float range)
        {
            if (nodeToSearch.IsSearchable == false)
                return;

            if (nodeToSearch is TransformObject && nodeToSearch.ChildDepth > 0)
            {
                // The object is updated. We can just take the global position.
                if (((TransformObject)nodeToSearch).IsUpdated == true)
                {
                    Vector2 distance = ((TransformObject)nodeToSearch).GlobalPosition - position;
                    // Squared lengths avoid a square root; a node exactly at range is not
                    // included.
                    if (distance.LengthSquared() < (range * range))
                    {
                        foundObjectsList.Add((TransformObject)nodeToSearch);
                    }
                }
                // The object is not updated yet. Use its local position instead.
                else
                {
                    Vector2 distance = ((TransformObject)nodeToSearch).Position - position;
                    if (distance.LengthSquared() < (range * range))
                    {
                        foundObjectsList.Add((TransformObject)nodeToSearch);
                    }
                }
            }

            for (int i = 0; i < nodeToSearch.Children.Count; i++)
            {
                this.GetObjectsInRange(ref foundObjectsList, Manager.Objects[nodeToSearch.Children[i]], position, range);
            }
        }

        /// <summary>
        /// Disposes the object tree and clears the waypoints; the shadow hulls are kept.
        /// </summary>
        public virtual void Dispose()
        {
            m_root.Dispose();
            m_particleContainer = null;
            m_waypoints.Clear();
        }

        #endregion

        #region Methods

        public virtual void Update(float deltaTime)
        {
            m_root.Update(deltaTime);
        }

        /// <summary>
        /// Draws every hull as a closed outline, using the modulo index to join the last point to
        /// the first. The hull at highlightId is green and all others red, so an out-of-range id
        /// highlights none.
        /// </summary>
        public void DrawGlobalShadowHullBorders(int highlightId)
        {
            Color lineColor = Color.Red;
            for (int i = 0; i < m_globalShadowHulls.Count; i++)
            {               
                if (highlightId == i)
                {
                    lineColor = Color.Green;
                }
                else
                {
                    lineColor = Color.Red;
                }

                for (int j = 0; j < m_globalShadowHulls[i].Count; j++)
                {
                    Manager.Graphic.DrawLine(m_globalShadowHulls[i][j], m_globalShadowHulls[i][(j+1)%m_globalShadowHulls[i].Count], 0.01f, lineColor, true);
                }
            }
        }

        /// <summary>
        /// Builds shadow geometry from every hull for one light. It finds the edges turned away
        /// from the light and extrudes each one away from it as a quad into
        /// Manager.Graphic.ShadowVertices.
        /// </summary>
        internal void CreateShadow(LightSource light)
        {
            int hullSize = 0;

            bool[] isolatedEdges = null;

            for (int j = 0; j < m_globalShadowHulls.Count; j++)
            {
                hullSize = m_globalShadowHulls[j].Count;
                // Empty hulls are skipped; the modulo below would otherwise divide by zero.
                if (hullSize == 0)
                    continue;

                isolatedEdges = new bool[hullSize];

                for (int i = 0; i < hullSize; i++)
                {
                    Vector2 p1 = m_globalShadowHulls[j][i];
                    Vector2 p2 = m_globalShadowHulls[j][(i + 1) % hullSize];

                    Vector2 middle = (p1 + p2) / 2.0f;

                    // Lightsource to middle of shadow edge
                    Vector2 distance = light.GlobalPosition - middle;

                    // Edge Normal
                    Vector2 normal = new Vector2((-(p2.Y - p1.Y)), p2.X - p1.X);

                    // The normal (-dy, dx) is compared with the vector from the edge middle to the
                    // light. A positive dot product marks the edge as facing the light; anything
                    // else marks it isolated. Which side counts as facing depends on the hull's
                    // point order.
                    if (Vector2.Dot(normal, distance) > 0)
                    {
                        isolatedEdges[i] = false;
                    }
                    // Is isolated
                    else
                    {
                        isolatedEdges[i] = true;
                    }
                }

                int shadowPosBegin = 0;
                int shadowPosEnd = 0;

                // shadowPosBegin becomes the first point of the run of isolated edges and
                // shadowPosEnd the first point after it. With no change between facing and
                // isolated edges, both stay 0.
                for (int i = 0; i < hullSize; i++)
                {
                    int i1 = i;
                    int i2 = (i + 1) % hullSize;

                    if (isolatedEdges[i1] == true && isolatedEdges[i2] == false)
                    {
                        shadowPosEnd = i2;
                    }
                    if (isolatedEdges[i1] == false && isolatedEdges[i2] == true)
                    {
                        shadowPosBegin = i2;
                    }
                }

                // Draw shadow
                int count;
                // count - 1 quads are drawn, one per isolated edge. Square example: isolated edges
                // 2 and 3 give begin 2 and end 0, so count is 4 + 1 - 2 + 0 = 3, and edges 2 and 3
                // get quads. When both are 0, count is hullSize + 1 and every edge gets one.
                if (shadowPosEnd > shadowPosBegin)
                {
                    count = (shadowPosEnd - shadowPosBegin) + 1;
                }
                else
                {
                    count = (hullSize + 1 - shadowPosBegin) + shadowPosEnd;
                }

                VertexPositionColor vertex = new VertexPositionColor();

                // One quad per shadow edge: its two points, then their far points
                int index = shadowPosBegin;
                for (int i = 0; i < count - 1; i++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        // Vertex order is index, index+1, far index+1, far index: k 1 and 2 take
                        // the edge's second point, and k 2 and 3 are pushed outward.
                        Vector2 position = m_globalShadowHulls[j][(index + (k == 1 || k == 2 ? 1 : 0)) % hullSize];

                        Vector3 normal = new Vector3(position, 0.0f) - new Vector3(light.GlobalPosition, 0.0f);

                        vertex = new VertexPositionColor();
                        vertex.Color = Color.Transparent;
                        // Far points move 9000 times the light-to-point vector further along it:
                        // light (0,0) and point (1,2) give (9001, 18002).
                        vertex.Position = new Vector3(position, 0.0f) + normal * (k < 2 ? 0.0f : 9000.0f);
                        Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;
                    }

                    Manager.Graphic.AddShadowTriangles(4);
                    index = (index + 1) % hullSize;
                }
            }
        }

        /// <summary>
        /// Save Scene to xml-file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="begin"></param>
        public void StartSave(string filePath, bool begin)
        {
            // The writer is closed in finally even when saving throws.
            XmlTextWriter writer = new XmlTextWriter(filePath, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;

            try
            {
                writer.WriteStartDocument();
                Save(writer, begin);
                writer.WriteEndDocument();
                writer.Flush();
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// With begin false no Scene element is opened, so the Name attribute goes onto whatever
        /// element the caller has open. Name is written first because attributes must come before
        /// any child element.
        /// </summary>
        protected virtual void Save(XmlWriter writer, bool begin)
        {
            if (begin == true)
            {
                writer.WriteStartElement("Scene");
            }

            writer.WriteAttributeString("Name", this.Name);

            // The root's content goes into the same element with begin false, which the XML
            // constructor reads back through TransformObject(node).
            m_root.Save(writer, false);

            if (m_waypoints.Count > 0)
            {
                writer.WriteStartElement("Waypoints");

                foreach (Waypoint waypoint in m_waypoints)
                {
                    writer.WriteStartElement("Waypoint");
                    writer.WriteAttributeString("X", waypoint.Position.X.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Y", waypoint.Position.Y.ToString(CultureInfo.InvariantCulture));

                    string neighboursIndexList = "";

                    foreach (Waypoint neighbour in waypoint.Neighbours)
                    {
                        int index = 0;
                        // Neighbours are stored as indices into m_waypoints, the form
                        // CreateWaypoints resolves; positions use the invariant culture to match
                        // its parsing.
                        for (int j = 0; j < m_waypoints.Count; j++)
                        {
                            if (neighbour == m_waypoints[j])
                            {
                                index = j;
                            }
                        }

                        if (neighboursIndexList.Length > 0)
                            neighboursIndexList += ",";
                        neighboursIndexList += index.ToString();
                    }

                    writer.WriteAttributeString("Neighbours", neighboursIndexList);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            // Sections are written only when non-empty; on load a missing section leaves the list
            // empty.
            if (m_globalShadowHulls.Count > 0)
            {
                writer.WriteStartElement("GlobalShadowHulls");
                for (int i = 0; i < m_globalShadowHulls.Count; i++)
                {
                    writer.WriteStartElement("Hull");
                    for (int j = 0; j < m_globalShadowHulls[i].Count; j++)
                    {
                        writer.WriteStartElement("Point");
                        writer.WriteAttributeString("X", m_globalShadowHulls[i][j].X.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Y", m_globalShadowHulls[i][j].Y.ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            if (begin == true)
            {
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
