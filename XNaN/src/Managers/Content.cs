/*
 * Carries two XNA content managers, both set by Manager.Initialize: Engine loads from the
 * library's own content root, and Game is the hosting game's manager.
 */
using Microsoft.Xna.Framework.Content;


namespace XNaN.Managers
{
    public class Content
    {
        private ContentManager m_engine;
        private ContentManager m_game;
        public ContentManager Engine
        {
            get { return m_engine; }
            set { m_engine = value; }
        }
        public ContentManager Game
        {
            get { return m_game; }
            set { m_game = value; }
        }
    }
}
