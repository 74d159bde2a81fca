/*
 * Runs one wave of enemy spawns defined by an XML node. Each "Type..." attribute becomes a
 * SpawnInfo with a total count, a cap on enemies alive at once and a spawn rate, and Update asks
 * the EnemyManager to place enemies on that schedule. AddAlive and RemoveAlive keep the per-type
 * alive counts that decide when the wave is done. The spawner becomes Finished when every entry
 * has spawned its count and none remain alive. Its end actions then trigger named
 * TriggerableObjects and can switch the map's active spawner; in a connected group they wait until
 * every member is finished.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrutalQuest.Managers;
using BrutalQuest.Objects.Enemies;
using BrutalQuest.Objects.Interactive;
using BrutalQuest.Scenes;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Objects;
using XNaN.Objects.Collision;

namespace BrutalQuest.Objects
{
    public class Spawner
    {
        /// <summary>
        /// Spawn centre; EnemyManager places each enemy on a circle of radius 0.2 around it.
        /// </summary>
        public Vector2 Position;
        public int TriggerId;
        public int Round;
        public bool Finished;
        SpawnInfo[] m_spawnings;
        int m_spawningsCount;
        Map m_ownerMap;

        /// <summary>
        /// Single end-trigger name, used when m_endTriggerCount is 0; a comma list goes to
        /// m_endTriggers instead.
        /// </summary>
        string m_endTrigger = "";
        string[] m_endTriggers;
        int m_endTriggerCount;

        bool m_usingEndTrigger = false;
        /// <summary>
        /// Spawner id written to the map's ActiveSpawnerId when this spawner ends; -1 means none.
        /// </summary>
        int m_endTriggerSpawn = -1;
        /// <summary>
        /// Group key in the map's ConnectedSpawners; -1 means the spawner ends on its own.
        /// </summary>
        int m_connectingId = -1;


        public Spawner(System.Xml.XmlNode node, Map map)
        {
            Position = Vector2.Zero;

            m_ownerMap = map;

            var spList = new List<SpawnInfo>();

            foreach (System.Xml.XmlAttribute attribute in node.Attributes)
            {
                // Attributes like "Type_Leaper" are spawn entries: Substring(5) skips "Type" and
                // the character after it. The value is "count,maxAlive,rate", e.g. "10,3,0.5"
                // spawns 10 in total, at most 3 alive at once, one every 2 seconds.
                if (attribute.Name.Length > 4 &&
                    attribute.Name.Substring(0, 4) == "Type")
                {
                    var sp = new SpawnInfo();

                    sp.Type = Enemy.GetTypeFromName(attribute.Name.Substring(5));
                    var values = attribute.Value.Split(',');

                    sp.Count = int.Parse(values[0]);
                    sp.MaxAlive = int.Parse(values[1]);
                    sp.Rate = float.Parse(values[2], CultureInfo.InvariantCulture);
                    sp.Timer = 0;
                    spList.Add(sp);
                }
                else
                {
                    switch (attribute.Name)
                    {
                        case "TriggerId":
                            TriggerId = int.Parse(attribute.Value);
                            break;

                        case "EndTrigger":
                            // "None" and "ObjectName" both mean no end trigger; a value with
                            // commas is split into several object names, all triggered at the end.
                            if (attribute.Value != "None" &&
                                attribute.Value != "ObjectName")
                            {
                                if (attribute.Value.Contains(','))
                                {
                                    m_endTriggers = attribute.Value.Split(',');
                                    m_endTriggerCount = m_endTriggers.Count();
                                }
                                else
                                {
                                    m_endTrigger = attribute.Value;
                                }

                                m_usingEndTrigger = true;
                            }

                            break;

                        case "EndTriggerSpawn":
                            m_endTriggerSpawn = int.Parse(attribute.Value);
                            break;

                        case "Round":
                            Round = int.Parse(attribute.Value);
                            break;

                        case "X":
                            Position.X = Convert.ToSingle(attribute.Value, CultureInfo.InvariantCulture);
                            break;

                        case "Y":
                            Position.Y = Convert.ToSingle(attribute.Value, CultureInfo.InvariantCulture);
                            break;

                        case "ConnectingId":
                            m_connectingId = int.Parse(attribute.Value);
                            break;
                    }
                }
            }

            m_spawningsCount = spList.Count;
            m_spawnings = spList.ToArray();

            // Joins the map's list for this group id, creating the list for the first member.
            if (m_connectingId > -1)
            {
                if (m_ownerMap.ConnectedSpawners.ContainsKey(m_connectingId))
                {
                    m_ownerMap.ConnectedSpawners[m_connectingId].Add(this);
                }
                else
                {
                    m_ownerMap.ConnectedSpawners.Add(m_connectingId, new List<Spawner>());
                    m_ownerMap.ConnectedSpawners[m_connectingId].Add(this);
                }
            }
        }

        /// <summary>
        /// Timers advance only for entries still below both their total and their alive cap, so a
        /// timer pauses while the cap is reached. After that, the method checks whether every entry
        /// is done and, if so, runs the end actions.
        /// </summary>
        public void Update(float deltaTime)
        {
            int finishedSpawns = 0;

            for (int i = 0; i < m_spawningsCount; i++)
            {
                if (m_spawnings[i].CurrentCount < m_spawnings[i].Count &&
                    m_spawnings[i].CurrentAlive < m_spawnings[i].MaxAlive)
                {
                    m_spawnings[i].Timer += deltaTime;

                    // Spawns once more than 1/Rate seconds have built up, then resets the timer to
                    // 0 so leftover time is dropped; with Rate 0 the threshold is infinity and the
                    // entry never spawns.
                    if (m_spawnings[i].Timer > 1 / m_spawnings[i].Rate)
                    {
                        m_spawnings[i].Timer = 0;
                        m_spawnings[i].CurrentCount++;

                        Manager.Get<EnemyManager>("Enemy").Place(m_spawnings[i].Type, m_ownerMap, this);
                    }
                }

                // An entry counts as done once its full count has been spawned and none of them
                // are alive.
                if (m_spawnings[i].CurrentCount == m_spawnings[i].Count &&
                    m_spawnings[i].CurrentAlive == 0)
                {
                    finishedSpawns++;
                }
            }

            // A spawner with no entries meets this on its first Update.
            if (finishedSpawns == m_spawningsCount)
            {
                Finished = true;

                bool hadConnectingTriggers = false;

                // In a group, spawners that finish while others are still running skip the end
                // actions on that call; only a call that finds every member Finished runs them.
                if (m_connectingId > -1)
                {
                    bool allFinished = true;

                    for (int i = 0; i < m_ownerMap.ConnectedSpawners[m_connectingId].Count; i++)
                    {
                        if (!m_ownerMap.ConnectedSpawners[m_connectingId][i].Finished)
                        {
                            allFinished = false;
                            break;
                        }
                    }

                    if (allFinished)
                    {
                        hadConnectingTriggers = true;
                    }
                }
                else
                {
                    hadConnectingTriggers = true;
                }

                if (hadConnectingTriggers)
                {
                    if (m_usingEndTrigger)
                    {
                        // m_endTriggerCount is non-zero only when the EndTrigger value held
                        // commas, so this chooses between the list and the single name.
                        if (m_endTriggerCount > 0)
                        {
                            for (int i = 0; i < m_endTriggerCount; i++)
                            {
                                var foundObject =
                                    m_ownerMap.Root.TraverseNode(m_endTriggers[i]);

                                // Any result that is not a TriggerableObject, null included,
                                // throws.
                                if (foundObject is TriggerableObject)
                                {
                                    ((TriggerableObject)foundObject).Trigger();
                                }
                                else
                                {
                                    throw new Exception("Target is not a TriggerableObject");
                                }
                            }
                        }
                        else
                        {
                            var foundObject =
                            m_ownerMap.Root.TraverseNode(m_endTrigger);

                            if (foundObject is TriggerableObject)
                            {
                                ((TriggerableObject)foundObject).Trigger();
                            }
                            else
                            {
                                throw new Exception("Target is not a TriggerableObject");
                            }
                        }

                    }

                    // Hands over to the next spawner by id; this runs even when no end trigger is
                    // set.
                    if (m_endTriggerSpawn > -1)
                    {
                        m_ownerMap.ActiveSpawnerId = m_endTriggerSpawn;
                    }
                }
            }
        }

        /// <summary>
        /// Only the first entry with this type is incremented, and a type with no entry changes
        /// nothing; RemoveAlive reverses it the same way.
        /// </summary>
        public void AddAlive(EnemyType type)
        {
            for (int i = 0; i < m_spawningsCount; i++)
            {
                if (m_spawnings[i].Type == type)
                {
                    m_spawnings[i].CurrentAlive++;
                    break;
                }
            }
        }

        public void RemoveAlive(EnemyType type)
        {
            for (int i = 0; i < m_spawningsCount; i++)
            {
                if (m_spawnings[i].Type == type)
                {
                    m_spawnings[i].CurrentAlive--;
                    break;
                }
            }
        }

        /// <summary>
        /// Reports whether the spawner would be finished once one more enemy of lastType dies.
        /// Every entry must have spawned its full count; entries of lastType need exactly 1 alive
        /// and all others need 0. Example: Count 5, CurrentCount 5 and CurrentAlive 1 for lastType
        /// gives true, while CurrentAlive 2 gives false.
        /// </summary>
        public bool IsFinished(EnemyType lastType)
        {
            int finishedSpawns = 0;

            for (int i = 0; i < m_spawningsCount; i++)
            {
                if (m_spawnings[i].Type == lastType)
                {
                    if (m_spawnings[i].CurrentCount == m_spawnings[i].Count &&
                        m_spawnings[i].CurrentAlive == 1)
                    {
                        finishedSpawns++;
                    }
                }
                else if (m_spawnings[i].CurrentCount == m_spawnings[i].Count &&
                    m_spawnings[i].CurrentAlive == 0)
                {
                    finishedSpawns++;
                }
            }

            if (finishedSpawns == m_spawningsCount)
            {
                return true;
            }

            return false;
        }
    }
}
