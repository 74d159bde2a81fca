/*
 * Holds a grid of tiles keyed by integer cell coordinates, loads it from XML and saves it back,
 * and draws it, builds its shadows and tests it for collisions. Tiles live in one list whose slots
 * are never taken out, only set to null, so integer indexes stay stable. A two-level dictionary of
 * square sections stores those indexes, so drawing and shadow building only visit cells near the
 * active camera. Draw skips tiles that Update has not yet positioned, and CreateShadow and
 * CreateGlobalShadowHullFromTiles read the CalculatedPosition that Update assigns.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using XNaN.Graphics;
using XNaN.Objects.Collision;
using System.Xml;

namespace XNaN.Objects
{
    /// <summary>
    /// Tile (X, Y) has its centre at X*TileSize.X, Y*TileSize.Y from the map origin and covers half
    /// a tile on either side. Get, HitTest, CreateShadow and Draw all rely on this centred
    /// convention.
    /// </summary>
    public class TileMap : DrawableObject
    {
        /// <summary>
        /// Wraps the raw slot list, so removed tiles appear as null entries at their old indexes.
        /// </summary>
        public ReadOnlyCollection<Tile> Tiles { get { return this.m_tiles.AsReadOnly(); } }
        /// <summary>
        /// Only DrawGrid, Save and the XML constructor use the four bounds; Add accepts tiles
        /// outside them.
        /// </summary>
        public int MaxX { get { return this.m_maxX; } set { this.m_maxX = value; } }
        public int MaxY { get { return this.m_maxY; } set { this.m_maxY = value; } }
        public int MinX { get { return this.m_minX; } set { this.m_minX = value; } }
        public int MinY { get { return this.m_minY; } set { this.m_minY = value; } }
        public float GridBorderSize { get { return this.m_gridBorderSize; } set { this.m_gridBorderSize = value; } }
        public bool UseTileFov { get { return this.m_useTileFov; } set { this.m_useTileFov = value; } }
        public Vector2 TileFovPosition { get { return this.m_tileFovPosition; } set { this.m_tileFovPosition = value; } }
        /// <summary>
        /// A public field rather than a property, so the XML constructor can assign TileSize.X and
        /// TileSize.Y in place. Through a property getter, those assignments would modify a copy of
        /// the struct and would not compile.
        /// </summary>
        public Vector2 TileSize = Vector2.Zero;

        private int m_maxX = 5;
        private int m_maxY;
        private int m_minX = -5;
        private int m_minY = -100;
        /// <summary>
        /// Incremented by Add once per append, so it matches the index each new tile receives and
        /// serves as the loop bound in Get and Update.
        /// </summary>
        private int m_tileListPosition;
        private float m_gridBorderSize = 0.01f;
        private List<Tile> m_tiles = new List<Tile>();

        /// <summary>
        /// Outer key is tile.X / m_sectionSize, inner key is tile.Y / m_sectionSize, and the value
        /// lists the m_tiles indexes in that block. C# integer division truncates toward zero, so
        /// with size 5, tiles -4..4 all map to section 0, 5..9 map to 1 and -9..-5 map to -1.
        /// </summary>
        private Dictionary<int, Dictionary<int, List<int>>> m_sections = new Dictionary<int, Dictionary<int, List<int>>>();
        private int m_sectionSize = 5;

        private bool m_useTileFov;
        /// <summary>
        /// Filled by CalculateFov, advanced in Update while UseTileFov is set, and queried in Draw.
        /// </summary>
        private TileFov m_tileFov = new TileFov();
        private Vector2 m_tileFovPosition = Vector2.Zero;
        /// <summary>
        /// Reused by each Draw call to hold the FOV origin converted to tile coordinates.
        /// </summary>
        private TileFovPosition m_tileBasedtileFovPosition = new TileFovPosition(0, 0);

        /// <summary>
        /// Scratch corners of the tile being shadowed in CreateShadow, in map-local space: min
        /// X/min Y, max X/min Y, max X/max Y, min X/max Y.
        /// </summary>
        private Vector2[] m_shadowHull = new Vector2[4];
        private bool[] m_backFacing = new bool[4];

        public TileMap() { }

        /// <summary>
        /// Reads tile size and grid bounds from attributes, then each Tile child under Tiles.
        /// Attributes missing from a Tile element leave the name and theme empty and the
        /// coordinates at 0. The template is looked up by theme, then by name, in
        /// Manager.Tile.Tiles, and Add drops a tile that repeats earlier coordinates.
        /// </summary>
        public TileMap(XmlNode node)
            : base(node)
        {
            foreach (XmlAttribute attr in node.Attributes)
            {
                switch (attr.Name)
                {
                    // Sizes parse with the invariant culture, matching the invariant formatting in
                    // Save.
                    case "TileWidth": TileSize.X = float.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "TileHeight": TileSize.Y = float.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture); break;

                    case "MaxX": this.m_maxX = int.Parse(attr.Value); break;
                    case "MinX": this.m_minX = int.Parse(attr.Value); break;
                    case "MaxY": this.m_maxY = int.Parse(attr.Value); break;
                    case "MinY": this.m_minY = int.Parse(attr.Value); break;
                }
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "Tiles":
                        foreach (XmlNode xmlTile in child.ChildNodes)
                        {
                            if (xmlTile.Name == "Tile")
                            {
                                string name = "";
                                string themeName = "";
                                int x = 0;
                                int y = 0;

                                foreach (XmlAttribute attr in xmlTile.Attributes)
                                {
                                    switch (attr.Name)
                                    {
                                        case "Name": name = attr.Value; break;
                                        case "ThemeName": themeName = attr.Value; break;
                                        case "X": x = int.Parse(attr.Value); break;
                                        case "Y": y = int.Parse(attr.Value); break;
                                    }
                                }

                                this.Add(new Tile(Manager.Tile.Tiles[themeName][name], x, y));
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Rejects a tile whose cell is already occupied, found by a linear scan through Get.
        /// Otherwise it appends the tile and records its new list index in its section. Example:
        /// tile (7, -3) with section size 5 goes to section [1][0]; if it is the fourth tile added,
        /// index 3 is stored there.
        /// </summary>
        public void Add(Tile tile)
        {
            if (this.Get(tile.X, tile.Y) != null)
                return;

            this.m_tiles.Add(tile);

            // Organize the sections
            int sectionX = tile.X / this.m_sectionSize;
            int sectionY = tile.Y / this.m_sectionSize;

            if (!this.m_sections.ContainsKey(sectionX))
                this.m_sections.Add(sectionX, new Dictionary<int, List<int>>());

            if (!this.m_sections[sectionX].ContainsKey(sectionY))
                this.m_sections[sectionX].Add(sectionY, new List<int>());

            // m_tileListPosition still holds the index the tile just received, because it is only
            // incremented after this store.
            this.m_sections[sectionX][sectionY].Add(this.m_tileListPosition);

            this.m_tileListPosition++;
        }

        /// <summary>
        /// Converts a world position to the nearest cell by rounding its offset from GlobalPosition
        /// in tile units. With TileSize.X 32, an offset of 47 gives floor(1.47 + 0.5) = 1 and 48
        /// gives floor(2.0) = 2, so the switch happens half a tile from a centre.
        /// </summary>
        public Tile Get(Vector2 position)
        {
            int x = (int)Math.Floor((position - this.GlobalPosition).X / this.TileSize.X + 0.5f);
            int y = (int)Math.Floor((position - this.GlobalPosition).Y / this.TileSize.Y + 0.5f);
            return this.Get(x, y);
        }

        /// <summary>
        /// Linear search over all slots that skips removed ones and returns null when no tile sits
        /// at (x, y); the section index is not used.
        /// </summary>
        public Tile Get(int x, int y)
        {
            for (int i = 0; i < this.m_tileListPosition; i++)
            {
                if (this.m_tiles[i] != null && this.m_tiles[i].X == x && this.m_tiles[i].Y == y)
                    return this.m_tiles[i];
            }

            return null;
        }

        /// <summary>
        /// Raw slot access: returns null for a removed tile and throws for an index outside the
        /// list.
        /// </summary>
        public Tile Get(int index)
        {
            return this.m_tiles[index];
        }

        public void Remove(Vector2 position)
        {
            this.Remove(this.Get(position));
        }

        public void Remove(int x, int y)
        {
            this.Remove(this.Get(x, y));
        }

        /// <summary>
        /// Null is ignored, so removing an empty cell through the position or coordinate overloads
        /// does nothing. The slot is set to null instead of removed so that indexes stored in
        /// sections stay valid.
        /// </summary>
        public void Remove(Tile tile)
        {           
            if (tile != null)
            {
                int index = this.m_tiles.IndexOf(tile);
                this.m_tiles[index] = null;
                int sectionX = tile.X / this.m_sectionSize;
                int sectionY = tile.Y / this.m_sectionSize;
                // List<int>.Remove deletes the first entry equal to index. The section is found
                // with the same truncating division that Add used.
                this.m_sections[sectionX][sectionY].Remove(index);
            }
        }

        /// <summary>
        /// Returns the index lists of every non-empty section overlapping the camera view, widened
        /// by one tile on each side. The lists returned are the live section lists, not copies.
        /// </summary>
        public List<List<int>> GetSections(Camera camera)
        {
            List<List<int>> output = new List<List<int>>();

            Vector2 topLeft = camera.GetTopLeft();
            Vector2 bottomRight = camera.GetBottomRight();

            // The one-tile padding at each corner includes tiles whose halves overlap the view
            // edge. Example: with TileSize 32, section size 5 and the map at the origin, a
            // top-left of (100, 0) gives corner (68, -32), tile (2, -1) and section (0, 0).
            Vector2 corner = topLeft - this.GlobalPosition - this.TileSize;
            var start = new IntVector2((int)(corner.X / this.TileSize.X) / this.m_sectionSize, (int)(corner.Y  / this.TileSize.Y) / this.m_sectionSize);
            corner = bottomRight - this.GlobalPosition + this.TileSize;
            var end = new IntVector2((int)(corner.X / this.TileSize.X) / this.m_sectionSize, (int)(corner.Y / this.TileSize.Y) / this.m_sectionSize);
            
            for (int x = start.X; x <= end.X; x++)
            {
                if (this.m_sections.ContainsKey(x))
                {
                    for(int y = start.Y; y <= end.Y; y++)
                        if (this.m_sections[x].ContainsKey(y))
                            output.Add(this.m_sections[x][y]);
                }
            }
            
            return output;
        }

        /// <summary>
        /// Returns sections in a square of 2 * neighbourDistance + 1 sections per side around the
        /// one containing position; neighbourDistance 1 gives up to nine lists. Tile coordinates
        /// here truncate rather than round, so an offset of 20 with TileSize 32 gives tile 0, where
        /// Get(Vector2) gives tile 1.
        /// </summary>
        public List<List<int>> GetSections(Vector2 position, int neighbourDistance)
        {
            List<List<int>> output = new List<List<int>>();
            Vector2 pos = position - this.GlobalPosition;
            int x = (int)(pos.X / this.TileSize.X);
            int y = (int)(pos.Y / this.TileSize.Y);

            int sectionX = x / this.m_sectionSize;
            int sectionY = y / this.m_sectionSize;

            for (int i = sectionX - neighbourDistance; i <= sectionX + neighbourDistance; i++)
                for (int j = sectionY - neighbourDistance; j <= sectionY + neighbourDistance; j++)
                    if (this.m_sections.ContainsKey(i) && this.m_sections[i].ContainsKey(j))
                        output.Add(this.m_sections[i][j]);

            return output;
        }

        /// <summary>
        /// Tiles whose Updated flag is false get CalculatedPosition from the map's global
        /// translation plus their cell offset, and are then flagged. Later frames skip them unless
        /// that flag is cleared, so moving the map does not move tiles that were already
        /// positioned.
        /// </summary>
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            for (int i = 0; i < this.m_tileListPosition; i++)
            {
                if (this.m_tiles[i] != null)
                {
                    if (!this.m_tiles[i].Updated)
                    {
                        Vector3 scale;
                        Vector3 translation;
                        Vector2 position;
                        Quaternion rotation;
                        float rotationValue;

                        this.GlobalMatrix.Decompose(out scale, out rotation, out translation);

                        position = new Vector2(translation.X, translation.Y);
                        Vector2 globalScale = new Vector2(scale.X, scale.Y);
                        // A unit quaternion's W is cos(angle/2), so twice its arccosine is the
                        // rotation angle; the sign of Z picks the direction about the screen axis.
                        rotationValue = Convert.ToSingle(Math.Acos(Convert.ToDouble(rotation.W))) * 2;

                        if (rotation.Z < 0)
                            rotationValue *= -1;

                        // Example: map translation (100, 50), TileSize (32, 32) and tile (2, -1)
                        // give CalculatedPosition (164, 18), the tile's centre.
                        Vector2 tilePosition = position;
                        tilePosition.X += this.TileSize.X * this.m_tiles[i].X;
                        tilePosition.Y += this.TileSize.Y * this.m_tiles[i].Y;
                        this.m_tiles[i].CalculatedPosition = tilePosition;
                        this.m_tiles[i].Updated = true;
                    }
                }
            }

            if (this.m_useTileFov)
                m_tileFov.Update();
        }

        /// <summary>
        /// Draws sprites of tiles in sections overlapping the active camera, skipping tiles with no
        /// sprite or not yet positioned by Update. With FOV on, a tile is drawn only if its
        /// coordinates appear in the visibility list. That list is scanned linearly for each tile,
        /// so the cost grows with visible tiles times list length.
        /// </summary>
        public override void Draw()
        {
            List<TileFovPosition> visibilityList = null;
            bool seenTile = false;
            if (this.m_useTileFov)
            {
                // Convert.ToInt16 rounds to nearest with halves to even and throws
                // OverflowException outside the short range. With TileSize 32, an offset of 48
                // (1.5) becomes 2 and 80 (2.5) also becomes 2.
                this.m_tileBasedtileFovPosition.X = Convert.ToInt16((m_tileFovPosition.X - this.GlobalPosition.X) / this.TileSize.X);
                this.m_tileBasedtileFovPosition.Y = Convert.ToInt16((m_tileFovPosition.Y - this.GlobalPosition.Y) / this.TileSize.Y);
                visibilityList = this.m_tileFov.GetVisibilityList(this.m_tileBasedtileFovPosition);
            }

            // One tile-sized rectangle is reused for every sprite; only X and Y change per tile.
            SingleRectangle rectangle = new SingleRectangle();
            rectangle.Width = this.TileSize.X;
            rectangle.Height = this.TileSize.Y;

            float maxTileSize = this.TileSize.X;
            if (this.TileSize.Y > maxTileSize) maxTileSize = this.TileSize.Y;

            // Inverse zoom times the viewport aspect ratio, plus the larger tile side, then
            // squared.
            float viewRadius = 1f / Manager.Camera.ActiveCamera.Zoom * (Manager.Camera.ActiveCamera.Viewport.Width / Convert.ToSingle(Manager.Camera.ActiveCamera.Viewport.Height)) + maxTileSize;
            viewRadius = viewRadius * viewRadius;
            List<List<int>> sections = this.GetSections(Manager.Camera.ActiveCamera);
            
            int bigIndexes = sections.Count(); 

            for (int bigIndex = 0; bigIndex < bigIndexes; bigIndex++)
            {
                int indexes = sections[bigIndex].Count();

                for (int i = 0; i < indexes; i++)
                {
                    if (this.m_tiles[sections[bigIndex][i]].Sprite != null)
                    {
                        if (this.m_tiles[sections[bigIndex][i]].Updated)
                        {
                            if (visibilityList != null)
                            {
                                seenTile = false;

                                for (int j = 0; j < visibilityList.Count; j++)
                                {
                                    if (visibilityList[j].X == this.m_tiles[sections[bigIndex][i]].X && visibilityList[j].Y == this.m_tiles[sections[bigIndex][i]].Y)
                                    {
                                        seenTile = true;
                                        break;
                                    }
                                }

                                // continue moves on to the next tile in the same section.
                                if (!seenTile)
                                    continue;
                            }

                            rectangle.X = this.m_tiles[sections[bigIndex][i]].CalculatedPosition.X;
                            rectangle.Y = this.m_tiles[sections[bigIndex][i]].CalculatedPosition.Y;
                            // Drawn with the map's Depth and a white colour carrying the map's
                            // Alpha, with the origin at the sprite's middle, so CalculatedPosition
                            // is the centre.
                            this.m_tiles[sections[bigIndex][i]].Sprite.Draw(ref rectangle, 0, this.Depth, 0, new Color(1f, 1f, 1f, this.Alpha), SpriteOriginType.Middle, true, SpriteEffects.None);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws grey lines along tile edges, which lie half a tile from tile centres. Vertical
        /// lines run from i = MinX - 1 to MaxX at Position.X + TileSize.X * i + TileSize.X / 2. The
        /// first is the left edge of column MinX and the last the right edge of column MaxX, and
        /// rows are handled the same way. This uses Position, not GlobalPosition.
        /// </summary>
        public void DrawGrid()
        {
            for (int i = this.m_minX - 1; i <= this.m_maxX; i++)
            {
                Vector2 startPosition = new Vector2(this.TileSize.X / 2 + this.Position.X + this.TileSize.X * i, this.TileSize.Y / 2 + this.Position.Y + this.TileSize.Y * this.m_minY - this.TileSize.Y);
                Vector2 endPosition = new Vector2(this.TileSize.X / 2 + this.Position.X + this.TileSize.X * i, this.TileSize.Y / 2 + this.Position.Y + this.TileSize.Y * this.m_maxY);
                Manager.Graphic.DrawLine(startPosition, endPosition, this.m_gridBorderSize, Color.Gray, true);
            }

            for (int i = this.m_minY - 1; i <= this.m_maxY; i++)
            {
                Vector2 startPosition = new Vector2(this.TileSize.X / 2 + this.Position.X + this.TileSize.X * this.m_maxX, this.TileSize.Y / 2 + this.Position.Y + this.TileSize.Y * i);
                Vector2 endPosition = new Vector2(this.TileSize.X / 2 + this.Position.X + this.TileSize.X * this.m_minX - this.TileSize.X, this.TileSize.Y / 2 + this.Position.Y + this.TileSize.Y * i);
                Manager.Graphic.DrawLine(startPosition, endPosition, this.m_gridBorderSize, Color.Gray, true);
            }
        }

        /// <summary>
        /// Hands the entire slot list to the FOV helper to start a calculation, including the null
        /// slots of removed tiles.
        /// </summary>
        public void CalculateFov()
        {
            this.m_tileFov.StartCalculateFov(this.m_tiles, null, true);
        }

        /// <summary>
        /// The same conversion Draw applies for the FOV origin: it rounds halves to even and throws
        /// when the result leaves the short range.
        /// </summary>
        public TileFovPosition ConvertPositionToTileFovPosition(Vector2 position)
        {
            TileFovPosition output = new TileFovPosition();
            output.X = Convert.ToInt16((position.X - this.GlobalPosition.X) / this.TileSize.X);
            output.Y = Convert.ToInt16((position.Y - this.GlobalPosition.Y) / this.TileSize.Y);
            return output;
        }

        /// <summary>
        /// Runs the base disposal, then empties the tile list.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.m_tiles.Clear();
        }

        /// <summary>
        /// Appends shadow geometry for one light to the shared Manager.Graphic vertex buffer. It
        /// uses only tiles in sections overlapping the active camera that cast shadows and whose
        /// centre lies within the light's range, compared as squared lengths. Each such tile yields
        /// two four-vertex quads, one per diagonal of its square, stretched away from the light.
        /// </summary>
        internal override void CreateShadow(LightSource light)
        {
            if (this.m_tiles.Count == 0)
                return;

            float maxTileSize = this.TileSize.X;
            if (this.TileSize.Y > maxTileSize) 
                maxTileSize = this.TileSize.Y;

            float viewRadius = 1f / Manager.Camera.ActiveCamera.Zoom * (Manager.Camera.ActiveCamera.Viewport.Width / Convert.ToSingle(Manager.Camera.ActiveCamera.Viewport.Height)) + maxTileSize;
            viewRadius = viewRadius * viewRadius;

            VertexPositionColor point;
            List<List<int>> sections = this.GetSections(Manager.Camera.ActiveCamera);
            int bigIndexes = sections.Count();
            Tile tile = null;

            for (int bigIndex = 0; bigIndex < bigIndexes; bigIndex++)
            {
                int indexes = sections[bigIndex].Count();

                for (int i = 0; i < indexes; i++)
                {
                    tile = m_tiles[sections[bigIndex][i]];

                    if (tile.CastShadow && (light.GlobalPosition - tile.CalculatedPosition).LengthSquared() < light.Range * light.Range)
                    {
                        // Corners are built from cell coordinates in map-local space and are
                        // offset by GlobalPosition only when turned into vertices. The range test
                        // above uses CalculatedPosition instead.
                        this.m_shadowHull[0] = new Vector2(tile.X * this.TileSize.X - this.TileSize.X / 2, tile.Y * this.TileSize.Y - this.TileSize.Y / 2);
                        this.m_shadowHull[1] = new Vector2(tile.X * this.TileSize.X + this.TileSize.X / 2, tile.Y * this.TileSize.Y - this.TileSize.Y / 2);
                        this.m_shadowHull[2] = new Vector2(tile.X * this.TileSize.X + this.TileSize.X / 2, tile.Y * this.TileSize.Y + this.TileSize.Y / 2);
                        this.m_shadowHull[3] = new Vector2(tile.X * this.TileSize.X - this.TileSize.X / 2, tile.Y * this.TileSize.Y + this.TileSize.Y / 2);

                        // j = 0 pairs corner 0 with corner 2, and j = 1 pairs corner 1 with corner
                        // 3.
                        for (int j = 0; j < 2; j++)
                        {
                            Vector3 currentEdgeDifference = new Vector3(this.GlobalPosition + this.m_shadowHull[j], 0) - new Vector3(light.GlobalPosition, 0);                        
                            Vector3 neighbourEdgeDifference = new Vector3(this.GlobalPosition + this.m_shadowHull[(j + 2) % 4], 0) - new Vector3(light.GlobalPosition, 0);

                            point = new VertexPositionColor();
                            point.Color = Color.Transparent;
                            point.Position = new Vector3(this.GlobalPosition + this.m_shadowHull[j], 0);
                            // ShadowVerticesCount is post-incremented, so each vertex takes the
                            // next free slot; AddShadowTriangles(4) follows the four writes.
                            Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = point;

                            point = new VertexPositionColor();
                            point.Color = Color.Transparent;
                            point.Position = new Vector3(this.GlobalPosition + this.m_shadowHull[(j + 2) % 4], 0);
                            Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = point;

                            point = new VertexPositionColor();
                            point.Color = Color.Transparent;
                            // Each far vertex is its corner plus 100 times the corner's offset
                            // from the light. A corner 10 units from the light therefore lands
                            // 1010 units from it along the same ray.
                            point.Position = new Vector3(this.GlobalPosition + this.m_shadowHull[(j + 2) % 4], 0) + neighbourEdgeDifference * 100;
                            Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = point;

                            point = new VertexPositionColor();
                            point.Color = Color.Transparent;
                            point.Position = new Vector3(this.GlobalPosition + this.m_shadowHull[j], 0) + currentEdgeDifference * 100;
                            Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = point;

                            Manager.Graphic.AddShadowTriangles(4);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first blocked tile, in list order, whose square strictly contains position,
        /// with the position snapped onto the side named by direction; with no hit, the base class
        /// decides. With TileSize 32 and Position 0, tile 2 spans 48 to 80, and a point exactly at
        /// 48 is not a hit. This uses Position, not GlobalPosition.
        /// </summary>
        public override HitTestResult HitTest(ref Vector2 position, HitTestDirection direction)
        {
            HitTestResult hitTestResult;
            
            foreach (Tile tile in this.m_tiles)
            {
                if (tile != null && tile.Blocked)
                {
                    if (position.X > this.Position.X + tile.X * this.TileSize.X - this.TileSize.X / 2 && position.X < this.Position.X + (tile.X + 1) * this.TileSize.X - this.TileSize.X / 2 &&
                     position.Y > this.Position.Y + tile.Y * this.TileSize.Y - this.TileSize.Y / 2 && position.Y < this.Position.Y + (tile.Y + 1) * this.TileSize.Y - this.TileSize.Y / 2)
                    {
                        switch (direction)
                        {
                            // Top snaps Y to the tile's lower-coordinate edge and Bottom to its
                            // higher one. Left and Right do the same on X, and the other
                            // coordinate is kept.
                            case HitTestDirection.Top: hitTestResult = new HitTestResult(new Vector2(position.X, this.Position.Y + tile.Y * this.TileSize.Y - this.TileSize.Y / 2), tile); break;
                            case HitTestDirection.Bottom: hitTestResult = new HitTestResult(new Vector2(position.X, this.Position.Y + (tile.Y + 1) * this.TileSize.Y - this.TileSize.Y / 2), tile); break;
                            case HitTestDirection.Left: hitTestResult = new HitTestResult(new Vector2(this.Position.X + tile.X * this.TileSize.X - this.TileSize.X / 2, position.Y), tile); break;
                            case HitTestDirection.Right: hitTestResult = new HitTestResult(new Vector2(this.Position.X + (tile.X + 1) * this.TileSize.X - this.TileSize.X / 2, position.Y), tile); break;
                            // Any other direction skips this tile, so such a query always ends at
                            // the base call.
                            default: continue;
                        }

                        return hitTestResult;
                    }
                }
            }

            return base.HitTest(ref position, direction);
        }

        /// <summary>
        /// Tiles form the outer loop, so the first blocked tile in list order that contains any of
        /// the points wins. The result keeps that point's unsnapped coordinate.
        /// </summary>
        public override HitTestResult HitTest(ref Vector2[] positions, HitTestDirection direction)
        {
            HitTestResult hitTestResult;

            foreach (Tile tile in this.m_tiles)
            {
                if (tile != null && tile.Blocked)
                {
                    foreach (Vector2 position in positions)
                    {
                        if (position.X > this.Position.X + tile.X * this.TileSize.X - this.TileSize.X / 2 && position.X < this.Position.X + (tile.X + 1) * this.TileSize.X - this.TileSize.X / 2 &&
                         position.Y > this.Position.Y + tile.Y * this.TileSize.Y - this.TileSize.Y / 2 && position.Y < this.Position.Y + (tile.Y + 1) * this.TileSize.Y - this.TileSize.Y / 2)
                        {
                            switch (direction)
                            {
                                case HitTestDirection.Top: hitTestResult = new HitTestResult(new Vector2(position.X, this.Position.Y + tile.Y * this.TileSize.Y - this.TileSize.Y / 2), tile); break;
                                case HitTestDirection.Bottom: hitTestResult = new HitTestResult(new Vector2(position.X, this.Position.Y + (tile.Y + 1) * this.TileSize.Y - this.TileSize.Y / 2), tile); break;
                                case HitTestDirection.Left: hitTestResult = new HitTestResult(new Vector2(this.Position.X + tile.X * this.TileSize.X - this.TileSize.X / 2, position.Y), tile); break;
                                case HitTestDirection.Right: hitTestResult = new HitTestResult(new Vector2(this.Position.X + (tile.X + 1) * this.TileSize.X - this.TileSize.X / 2, position.Y), tile); break;
                                // continue moves on to the next point of the same tile.
                                default: continue;
                            }

                            return hitTestResult;
                        }
                    }
                }
            }

            return base.HitTest(ref positions, direction);
        }

        /// <summary>
        /// Groups the non-excluded tiles into clusters and adds one corner list per cluster to
        /// Scene.GlobalShadowHulls. A tile joins the first set holding a tile within one cell in X
        /// and Y, diagonals included. Sets are never merged, so order matters: adding (0,0), (2,0),
        /// (1,0) gives {(0,0),(1,0)} and {(2,0)}.
        /// </summary>
        public void CreateGlobalShadowHullFromTiles(string excludeAttribute)
        {
            List<List<Tile>> tileSets = new List<List<Tile>>();
            List<List<Vector2>> globalHulls = new List<List<Vector2>>();
            List<Tile> tileSet;
            bool tileInSet;

            foreach (Tile tile in this.m_tiles)
            {
                if (tile == null || tile.HasAttribute(excludeAttribute))
                    continue;

                if (tileSets.Count == 0)
                {
                    tileSet = new List<Tile>();
                    tileSet.Add(tile);
                    tileSets.Add(tileSet);
                }
                else
                {
                    tileInSet = false;

                    foreach (List<Tile> Set in tileSets)
                    {
                        foreach (Tile setTile in Set)
                        {
                            if (tile.X - 1 == setTile.X || tile.X + 1 == setTile.X || tile.X == setTile.X)
                            {
                                if (tile.Y - 1 == setTile.Y || tile.Y + 1 == setTile.Y || tile.Y == setTile.Y)
                                {
                                    tileInSet = true;
                                    Set.Add(tile);
                                    break;
                                }
                            }
                        }

                        if (tileInSet)
                            break;
                    }

                    if (!tileInSet)
                    {
                        tileSet = new List<Tile>();
                        tileSet.Add(tile);
                        tileSets.Add(tileSet);
                    }
                }
            }
            
            foreach (List<Tile> set in tileSets)
            {
                // Each hull holds the four corners of every tile in the set, unsorted, around the
                // CalculatedPosition set by Update, so n tiles give 4n points.
                List<Vector2> hull = new List<Vector2>();

                foreach (Tile tile in set)
                {
                    hull.Add(new Vector2(tile.CalculatedPosition.X - this.TileSize.X / 2, tile.CalculatedPosition.Y - this.TileSize.Y / 2));
                    hull.Add(new Vector2(tile.CalculatedPosition.X + this.TileSize.X / 2, tile.CalculatedPosition.Y - this.TileSize.Y / 2));
                    hull.Add(new Vector2(tile.CalculatedPosition.X + this.TileSize.X / 2, tile.CalculatedPosition.Y + this.TileSize.Y / 2));
                    hull.Add(new Vector2(tile.CalculatedPosition.X - this.TileSize.X / 2, tile.CalculatedPosition.Y + this.TileSize.Y / 2));
                }

                globalHulls.Add(hull);
            }

            Scene.GlobalShadowHulls.AddRange(globalHulls);
        }

        /// <summary>
        /// Writes XML in the form the XmlNode constructor reads. With begin true it opens and
        /// closes its own TileMap element; with false it writes into an element the caller opened.
        /// Map attributes come before the Tiles child because XmlWriter accepts attributes only
        /// before an element's content.
        /// </summary>
        public override void Save(XmlWriter writer, bool begin)
        {
            if (begin)
                writer.WriteStartElement("TileMap");

            writer.WriteAttributeString("TileWidth", this.TileSize.X.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString("TileHeight", this.TileSize.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));

            writer.WriteAttributeString("MaxX", this.m_maxX.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString("MinX", this.m_minX.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString("MaxY", this.m_maxY.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString("MinY", this.m_minY.ToString(System.Globalization.CultureInfo.InvariantCulture));

            base.Save(writer, false);

            writer.WriteStartElement("Tiles");
            // Removed slots are skipped, so saving and reloading packs the tiles into consecutive
            // indexes.
            foreach (Tile tile in this.m_tiles)
            {
                if (tile != null)
                {
                    writer.WriteStartElement("Tile");
                    writer.WriteAttributeString("Name", tile.Name);
                    writer.WriteAttributeString("ThemeName", tile.ThemeName);
                    writer.WriteAttributeString("X", tile.X.ToString());
                    writer.WriteAttributeString("Y", tile.Y.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            if (begin)
                writer.WriteEndElement();        
        }

    }
}
