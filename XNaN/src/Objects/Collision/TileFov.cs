/*
 * Precomputes, for every open tile inside the bounding box of the blocked tiles, which cells in a
 * surrounding window have an unblocked ray to it, by sampling points along short grid rays.
 * StartCalculateFov collects blocked positions on the calling thread and queues Calculation on the
 * thread pool. The worker stores its result in m_tempFovTiles under the mutex. Update, called
 * later from the owning thread, moves that result into m_fovTiles and clears m_running. Results
 * can be written to and read back from a plain text format with Save and Load, and are queried per
 * tile through GetVisibilityList.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace XNaN.Objects.Collision
{
    /// <summary>
    /// Tile grid coordinate; lookups compare X and Y separately.
    /// </summary>
    public struct TileFovPosition
    {
        public short X;
        public short Y;

        public TileFovPosition(short x, short y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Result entry for one open tile: VisibleTiles lists each window cell whose ray reached this
    /// tile unblocked, and Calculation appends the tile itself last.
    /// </summary>
    public class TileFovTile
    {
        public TileFovPosition Position;
        public List<TileFovPosition> VisibleTiles = new List<TileFovPosition>();

        public TileFovTile(TileFovPosition position)
        {
            Position = position;
        }
    }

    public class TileFov
    {
        /// <summary>
        /// Snapshot handed to the thread-pool worker as its state object, so the worker reads only
        /// the blocked-position list built for it and not the caller's tiles.
        /// </summary>
        private class CalculationData
        {
            public List<TileFovPosition> ListOfTiles;
            public bool SeeWalls;

            public CalculationData(List<TileFovPosition> listOfTiles, bool seeWalls)
            {
                ListOfTiles = listOfTiles;
                SeeWalls = seeWalls;
            }
        }

        // List of all tiles with their visibility.
        private List<TileFovTile> m_fovTiles;

        /// <summary>
        /// Guards the handoff of m_tempFovTiles between the worker thread and Update.
        /// </summary>
        private Mutex m_threadMutex;

        /// <summary>
        /// Finished result waiting for Update; null while a calculation runs and again after Update
        /// has taken it.
        /// </summary>
        private List<TileFovTile> m_tempFovTiles;

        /// <summary>
        /// Set when a calculation is queued and cleared only by Update once the result is taken, so
        /// further StartCalculateFov calls are ignored until then.
        /// </summary>
        private bool m_running;

        #region Constructors
        public TileFov()
        {
            m_threadMutex = new Mutex();
        }
        #endregion

        /// <summary>
        /// Linear search over the results; returns the stored list itself, not a copy. Null when
        /// nothing has been calculated or loaded, or when the position was blocked or lay outside
        /// the calculated area.
        /// </summary>
        public List<TileFovPosition> GetVisibilityList(TileFovPosition position)
        {
            if (m_fovTiles == null)
                return null;

            for (int i = 0; i < m_fovTiles.Count; i++)
            {
                if (m_fovTiles[i].Position.X == position.X &&
                    m_fovTiles[i].Position.Y == position.Y)
                {
                    return m_fovTiles[i].VisibleTiles;
                }
            }

            return null;
        }

        /// <summary>
        /// Has to be called repeatedly after StartCalculateFov: nothing reaches GetVisibilityList
        /// until this runs after the worker has finished.
        /// </summary>
        public void Update()
        {
            if (m_threadMutex == null)
                return;

            m_threadMutex.WaitOne();
            if (m_tempFovTiles != null)
            {
                m_fovTiles = m_tempFovTiles;
                m_tempFovTiles = null;

                m_running = false;
            }
            m_threadMutex.ReleaseMutex();
        }

        /// <summary>
        /// True as soon as any result is present, which includes a loaded one or one from an
        /// earlier run that a newer calculation has not replaced yet.
        /// </summary>
        public bool CheckCalculationDone()
        {
            if (m_fovTiles != null)
                return true;

            return false;
        }

        /// <summary>
        /// Only blocked tiles go into the worker's list. A blocked tile carrying any of
        /// avoidAttributes is left out and so lets rays pass; a null avoidAttributes keeps all
        /// blocked tiles. Coordinates are cast to short.
        /// </summary>
        public void StartCalculateFov(List<Tile> tiles, List<string> avoidAttributes, bool seeWalls)
        {
            if (m_running == true)
                return;

            m_running = true;

            List<TileFovPosition> blockedTiles = new List<TileFovPosition>();

            for (int i = 0; i < tiles.Count; i++)
            {
                if (tiles[i].Blocked)
                {
                    bool add = true;

                    if (avoidAttributes != null)
                    {
                        for (int j = 0; j < avoidAttributes.Count; j++)
                        {
                            if (tiles[i].HasAttribute(avoidAttributes[j]))
                            {
                                add = false;
                                break;
                            }
                        }
                    }

                    if (add == true)
                    {
                        blockedTiles.Add(new TileFovPosition((short)tiles[i].X, (short)tiles[i].Y));   
                    }
                }
            }

            // From here on the worker runs on a pool thread; Update picks up its result.
            ThreadPool.QueueUserWorkItem(Calculation, new CalculationData(blockedTiles, seeWalls));
        }

        /// <summary>
        /// Same filtering and queuing as the List overload, for a read-only collection.
        /// </summary>
        public void StartCalculateFov(System.Collections.ObjectModel.ReadOnlyCollection<Tile> tiles, List<string> avoidAttributes, bool seeWalls)
        {
            if (m_running == true)
                return;

            m_running = true;

            List<TileFovPosition> blockedTiles = new List<TileFovPosition>();

            for (int i = 0; i < tiles.Count; i++)
            {
                if (tiles[i].Blocked)
                {
                    bool add = true;

                    if (avoidAttributes != null)
                    {
                        for (int j = 0; j < avoidAttributes.Count; j++)
                        {
                            if (tiles[i].HasAttribute(avoidAttributes[j]))
                            {
                                add = false;
                                break;
                            }
                        }
                    }

                    if (add == true)
                    {
                        blockedTiles.Add(new TileFovPosition((short)tiles[i].X, (short)tiles[i].Y));
                    }
                }
            }

            ThreadPool.QueueUserWorkItem(Calculation, new CalculationData(blockedTiles, seeWalls));
        }

        /// <summary>
        /// Does nothing until a result exists. Each tile is written as an X,Y line followed by one
        /// #X,Y line per visible cell, e.g. "4,2" then "#3,2" and "#4,2", using invariant digits.
        /// </summary>
        public void Save(string fileName)
        {
            if (CheckCalculationDone() == false)
                return;

            StreamWriter writer = new StreamWriter(fileName, false);

            for (int i = 0; i < m_fovTiles.Count; i++)
            {
                writer.Write(m_fovTiles[i].Position.X.ToString(CultureInfo.InvariantCulture) + "," + m_fovTiles[i].Position.Y.ToString(CultureInfo.InvariantCulture) + "\n");
                for (int j = 0; j < m_fovTiles[i].VisibleTiles.Count; j++)
                {
                    writer.Write("#" + m_fovTiles[i].VisibleTiles[j].X.ToString(CultureInfo.InvariantCulture) + "," + m_fovTiles[i].VisibleTiles[j].Y.ToString(CultureInfo.InvariantCulture) + "\n");
                }
            }


            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Replaces m_fovTiles directly, without the mutex or Update and without touching
        /// m_running; the old result is dropped before the text is read.
        /// </summary>
        public void Load(string fileName, bool fromContent)
        {
            m_fovTiles = new List<TileFovTile>();

            string contentString = "";

            if (fromContent)
            {
                contentString = Manager.Content.Game.Load<string>(fileName);
            }
            else
            {
                StreamReader reader = new StreamReader(fileName);
                contentString = reader.ReadToEnd();
                reader.Close();
            }

            string[] lines = contentString.Split('\n');

            TileFovTile fovTile = null;

            for (int i = 0; i < lines.Count(); i++)
            {
                // Blank lines, including the empty piece after the final newline, are skipped.
                if (lines[i].Trim() == "")
                    continue;

                // A line without # starts a new tile; # lines before the first tile line fall
                // through both branches and are ignored.
                if (lines[i].StartsWith("#") == false)
                {
                    // theres already added one FovTile. so put it in the list and then create the new one
                    if (fovTile != null)
                    {
                        m_fovTiles.Add(fovTile);
                    }

                    string[] posString = lines[i].Split(',');
                    fovTile = new TileFovTile(new TileFovPosition(short.Parse(posString[0]), short.Parse(posString[1])));
                }
                else if (fovTile != null)
                {
                    string[] posString = lines[i].Substring(1).Split(',');
                    fovTile.VisibleTiles.Add(new TileFovPosition(short.Parse(posString[0]), short.Parse(posString[1])));
                }
            }

            // The last tile has no following header line to add it, so it is added here.
            if (fovTile != null)
            {
                m_fovTiles.Add(fovTile);
            }
        }


        /// <summary>
        /// The internal calculation process
        /// </summary>
        /// <param name="state"></param>
        private void Calculation(object state)
        {
            List<TileFovPosition> listOfTiles = ((CalculationData)state).ListOfTiles;
            bool seeWalls = ((CalculationData)state).SeeWalls;

            List<TileFovTile> fovTiles = new List<TileFovTile>();

            // Bounding box of the blocked tiles; only cells inside it get a result. With no
            // blocked tiles min stays above max, the loops never run, and an empty list is
            // published, which still counts as done.
            TileFovPosition minPosition = new TileFovPosition(Int16.MaxValue, Int16.MaxValue);
            TileFovPosition maxPosition = new TileFovPosition(-Int16.MaxValue, -Int16.MaxValue);

            for (int j = 0; j < listOfTiles.Count; j++)
            {
                if (listOfTiles[j].X < minPosition.X)
                {
                    minPosition.X = listOfTiles[j].X;
                }
                if (listOfTiles[j].Y < minPosition.Y)
                {
                    minPosition.Y = listOfTiles[j].Y;
                }

                if (listOfTiles[j].X > maxPosition.X)
                {
                    maxPosition.X = listOfTiles[j].X;
                }
                if (listOfTiles[j].Y > maxPosition.Y)
                {
                    maxPosition.Y = listOfTiles[j].Y;
                }
            }

            for (short i = minPosition.X; i <= maxPosition.X; i++)
            {
                for (short j = minPosition.Y; j <= maxPosition.Y; j++)
                {
                    // only calculate for tiles which are not blocked
                    bool canCalculate = true;

                    // Blocked cells get no entry, so GetVisibilityList returns null for them.
                    for (int k = 0; k < listOfTiles.Count; k++)
                    {
                        if (listOfTiles[k].X == i && listOfTiles[k].Y == j)
                        {
                            canCalculate = false;
                            break;
                        }
                    }

                    if (canCalculate == true)
                    {
                        TileFovTile fovTile = new TileFovTile(new TileFovPosition(i, j));

                        // Loop in a 10x10 area in center of to position (arround the to position)
                        for (short x = Convert.ToInt16(i - 5); x < i + 5; x++)
                        {
                            // The window runs from i-5 to i+4 and j-5 to j+4, ten cells wide with
                            // one more cell before the target than after. Cells outside the
                            // bounding box are never in the blocked list, so they count as open.
                            for (short y = Convert.ToInt16(j - 5); y < j + 5; y++)
                            {
                                // We need the distance between both positions to know how many points we need who
                                // are between them
                                Vector2 distance = new Vector2(i - x, j - y);
                                // About three samples per tile of distance: from (i-3, j-4) the
                                // length is 5, giving 15 steps of (0.2, 0.267). For the target
                                // cell itself steps is 0, so the step vector is not finite, but
                                // the loop below never runs.
                                short steps = Convert.ToInt16(distance.Length() * 3);

                                // Calculate single "step"
                                distance = (distance / steps);

                                // Stores the current "step", beginning with the x and y closed to the from position.
                                Vector2 direction = new Vector2(x, y);

                                // Forces the first sample to be checked even though a step of
                                // about a third of a tile rounds back to the origin cell. It also
                                // keeps that first sample from counting as reaching the target.
                                bool isLastPoint = true;
                                bool isBlocked = false;
                                TileFovPosition lastStep = new TileFovPosition(x, y);
                                for (short l = 0; l < steps; l++)
                                {
                                    direction += distance;

                                    // Round to the nearest tile.
                                    short resX = Convert.ToInt16(direction.X);
                                    // Convert.ToInt16 rounds to nearest with ties to even, so 2.5
                                    // gives 2 and 3.5 gives 4.
                                    short resY = Convert.ToInt16(direction.Y);

                                    // Only go when its a new tile.
                                    if (isLastPoint || lastStep.X != resX || lastStep.Y != resY)
                                    {
                                        lastStep = new TileFovPosition(resX, resY);
                                        // Reaching the target after at least one sample means the
                                        // ray from (x, y) is clear, so the origin cell joins the
                                        // list.
                                        if (resX == i && resY == j && isLastPoint == false)
                                        {
                                            fovTile.VisibleTiles.Add(new TileFovPosition(x, y));
                                            break;
                                        }
                                        else
                                        {
                                            isLastPoint = false;

                                            isBlocked = false;

                                            // Linear scan of all blocked positions for the sampled
                                            // cell.
                                            for (int k = 0; k < listOfTiles.Count; k++)
                                            {
                                                // The origin cell's own wall entry is skipped when
                                                // seeWalls is true, so wall cells can be listed.
                                                // With seeWalls false it blocks while the ray is
                                                // still inside that cell, which is the case on the
                                                // first checked sample, so wall cells are not
                                                // listed.
                                                if (listOfTiles[k].X == x && listOfTiles[k].Y == y)
                                                {
                                                    if (seeWalls == false && listOfTiles[k].X == resX && listOfTiles[k].Y == resY)
                                                    {
                                                        isBlocked = true;
                                                        break;
                                                    }
                                                    continue;
                                                }

                                                // Any other blocked cell on the ray stops it, and
                                                // the origin is not added.
                                                if (listOfTiles[k].X == resX && listOfTiles[k].Y == resY)
                                                {
                                                    isBlocked = true;
                                                    break;
                                                }
                                            }

                                            if (isBlocked == true)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The tile itself is seen too (no ray is cast to it)
                        fovTile.VisibleTiles.Add(new TileFovPosition(i, j));
                        fovTiles.Add(fovTile);
                    }
                }
            }

            // Publish under the mutex; Update moves this list into m_fovTiles.
            m_threadMutex.WaitOne();
            m_tempFovTiles = fovTiles;
            m_threadMutex.ReleaseMutex();
        }
    }
}
