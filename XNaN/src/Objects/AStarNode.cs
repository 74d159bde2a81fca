/*
 * Per-waypoint record for the A* search in Scene.GetAStarPath. StartCost is the path length so far
 * and EndCost the straight-line estimate to the goal. TotalCost is their sum and picks the next
 * node, and Parent is followed backwards to rebuild the path.
 */
using Microsoft.Xna.Framework;

namespace XNaN.Objects
{
    public class AStarNode
    {
        private float m_totalCost;
        private float m_startCost;
        private float m_endCost;

        private Waypoint m_waypoint;

        private AStarNode m_parent;

        public float TotalCost
        {
            get { return m_totalCost; }
            set { m_totalCost = value; }
        }

        public float StartCost
        {
            get { return m_startCost; }
            set { m_startCost = value; }
        }

        public float EndCost
        {
            get { return m_endCost; }
            set { m_endCost = value; }
        }

        public Waypoint Waypoint
        {
            get { return m_waypoint; }
            set { m_waypoint = value; }
        }

        public AStarNode Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        /// <summary>
        /// All costs start at zero; the search fills them in after construction.
        /// </summary>
        public AStarNode(Waypoint waypoint, AStarNode parent)
        {
            m_waypoint = waypoint;
            m_parent = parent;
        }
    }
}
