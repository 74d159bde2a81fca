/*
 * Keeps a fixed pool of decal objects built up front and reuses them in round-robin order. Each
 * CreateNewDecal call takes the slot under a cursor, gives it a sprite copy for the requested
 * type, reinitializes it, attaches it to the active scene's root if it is not already there, and
 * advances the cursor, so the oldest decal is overwritten.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using static XNaN.Manager;
using XNaN.Objects;
using XNaN.Objects.Collision;

namespace BrutalQuest.Managers
{
    public class DecalManager : XNaN.CustomManager
    {
        #region Subclasses
        public enum DecalType
        {
            Blood
        }
        #endregion

        #region Member Variables
        private Objects.Decal[] m_decalList;
        private int m_currentDecal;
        private int m_numberOfDecals;
        #endregion

        #region Initialize, Update and Misc
        public DecalManager(int nNumberOfDecals)
        {
            m_numberOfDecals = nNumberOfDecals;
            m_decalList = new Objects.Decal[nNumberOfDecals];
            Random r = new Random();
            for (int i = 0; i < nNumberOfDecals; i++)
            {
                m_decalList[i] = new Objects.Decal(1f, r);
            }
        }

        public void CreateNewDecal(Color cColor, float fScale, DecalType decalType, Vector2 vPosition)
        {
            Objects.Decal d = m_decalList[m_currentDecal];

			switch (decalType)
			{
				case DecalType.Blood: d.Sprite = Sprite.GetSpriteCopy("BloodDecals");
					break;
			}

            d.Initialize(cColor, fScale, vPosition);

            if (!d.IsInActiveScene)
            {
                Scene.ActiveScene.Root.AddChild(d);
            }

            m_currentDecal++;
            // Wraps the cursor: with 3 decals, slot 2 goes to 3 and then back to 0.
            m_currentDecal %= m_numberOfDecals;
        }
        #endregion
    }
}
