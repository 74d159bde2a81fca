/*
 * Keeps a fixed pool of pre-built enemies, split into 15 equal blocks of sizePerEnemy slots with
 * one block per enemy type. The constructor fills every block with a Humanoid, Splitter or Leaper
 * set to that block's type. Place works out the block from the type's integer value, then spawns
 * the first slot whose Used flag is false, either around a spawner or around a given point.
 * Nothing is allocated after construction. If every slot in the block is in use, the request is
 * dropped without error.
 */
using System;
using BrutalQuest.Objects;
using BrutalQuest.Objects.Enemies;
using BrutalQuest.Scenes;
using Microsoft.Xna.Framework;
using XNaN;

namespace BrutalQuest.Managers
{
    public class EnemyManager : CustomManager
    {
        /// <summary>
        /// Number of type blocks in the pool; it must cover the highest block index the constructor
        /// writes (14) and the highest type value Place is called with.
        /// </summary>
        const int m_numberOfEnemyTypes = 15;
        /// <summary>
        /// Flat pool laid out as consecutive blocks: block k holds indices k*sizePerEnemy up to
        /// (k+1)*sizePerEnemy-1.
        /// </summary>
        Enemy[] m_enemyPool;
        int m_sizePerEnemy;
        Random m_random = new Random();

        /// <summary>
        /// Fills each of the 15 blocks exactly once: blocks 0, 1, 6, 7, 9 and 14 get Humanoids, 2-4
        /// and 10-13 get Splitters, and 5 and 8 get Leapers. The blocks are written out of order,
        /// and each multiplier must equal the type's integer value minus one, since that is how
        /// Place finds the block again.
        /// </summary>
        public EnemyManager(int sizePerEnemy)
        {
            m_sizePerEnemy = sizePerEnemy;

            // Example: sizePerEnemy 4 gives 60 slots, and block 6 (SlimyHumanoid) covers indices
            // 24 to 27.
            m_enemyPool = new Enemy[m_numberOfEnemyTypes * sizePerEnemy];

            // Humanoid
            int offset = 0;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Humanoid(EnemyType.Humanoid);
            }

            // Scientist
            offset += sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Humanoid(EnemyType.Scientist);
            }

            // Slimy_Humanoid
            offset = 6 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Humanoid(EnemyType.SlimyHumanoid);
            }

            // Snapping_Humanoid
            offset = 9 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Humanoid(EnemyType.SnappingHumanoid);
            }

            // Explosive_Humanoid
            offset = 7 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Humanoid(EnemyType.ExplosiveHumanoid);
            }

            // Siamese_Humanoid
            offset = 14 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Humanoid(EnemyType.SiameseHumanoid);
            }

            // Splitter_First
            offset = 2 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Splitter(EnemyType.Splitter1);
            }

            // Splitter_Second
            offset = 3 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Splitter(EnemyType.Splitter2);
            }

            // Splitter_Third
            offset = 4 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Splitter(EnemyType.Splitter3);
            }

            // Red_Splitter_First
            offset = 10 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Splitter(EnemyType.RedSplitter1);
            }

            // Red_Splitter_Second
            offset = 11 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Splitter(EnemyType.RedSplitter2);
            }

            // Red_Splitter_Third
            offset = 12 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Splitter(EnemyType.RedSplitter3);
            }

            // Red_Splitter_Final
            offset = 13 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Splitter(EnemyType.RedSplitter4);
            }

            // Leaper
            offset = 5 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Leaper(EnemyType.Leaper);
            }

            // Queen_Leaper
            offset = 8 * sizePerEnemy;

            for (int i = 0; i < sizePerEnemy; i++)
            {
                m_enemyPool[offset + i] = new Leaper(EnemyType.QueenLeaper);
            }
        }

        /// <summary>
        /// Spawns one enemy of the given type for a spawner and passes the spawner on to Spawn;
        /// only that type's block is scanned, and the loop stops at the first free slot.
        /// </summary>
        public void Place(EnemyType type, Map map, Spawner spawner)
        {
            // Example: type value 3 with sizePerEnemy 4 gives offset 8, so slots 8 to 11 are
            // searched; a type value of 0 would give a negative offset and an out-of-range index.
            int offset = ((int)type - 1) * m_sizePerEnemy;

            for (int i = offset; i < offset + m_sizePerEnemy; i++)
            {
                if (!m_enemyPool[i].Used)
                {
                    // Rotating the unit X vector by a random angle in [0, 2π) and scaling by 0.2
                    // gives a point on a circle of radius 0.2, so enemies from the same spawner
                    // don't land on exactly the same spot.
                    var position =
                        Vector2.Transform(Vector2.UnitX,
                        Matrix.CreateRotationZ((float)(2 * Math.PI * m_random.NextDouble()))
                        ) * 0.2f;

                    m_enemyPool[i].Spawn(map, spawner.Position + position, spawner);
                    break;
                }
            }
        }

        /// <summary>
        /// Same block search as the spawner overload, but spreads around an arbitrary position and
        /// passes null in place of a spawner.
        /// </summary>
        public void Place(EnemyType type, Map map, Vector2 position)
        {
            int offset = ((int)type - 1) * m_sizePerEnemy;

            for (int i = offset; i < offset + m_sizePerEnemy; i++)
            {
                if (!m_enemyPool[i].Used)
                {
                    var spread = 
                        Vector2.Transform(Vector2.UnitX,
                        Matrix.CreateRotationZ((float)(2 * Math.PI * m_random.NextDouble())) 
                        ) * 0.2f;

                    m_enemyPool[i].Spawn(map, position + spread, null);
                    break;
                }
            }
        }
    }
}
