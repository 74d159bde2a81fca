/*
 * Cuts a texture into a grid of equal sprite cells and draws one cell at a time to the screen. A
 * sheet can be built from a texture and a cell size, as an empty named sheet, or from an XML node.
 * The XML route also registers the sheet with the sprite manager and can create a matching sprite
 * with one animation, and Save writes back the attributes that node reads. Draw turns a starting
 * cell plus a frame count into a source rectangle and applies the pivot. It then maps world or
 * screen-fraction coordinates to pixels through the active camera. Finally it draws through
 * whichever sprite batch is already open, or through its own Begin/End pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using XNaN.Objects;

namespace XNaN.Graphics
{
    public class SpriteSheet
    {
        /// <summary>
        /// The sprite width.
        /// </summary>
        public int SpriteWidth
        {
            get { return m_iWidth; }
            // Changing the cell size here leaves the cached column and row counts as they were;
            // they are recomputed only when Texture is assigned.
            set { m_iWidth = value; }
        }

        /// <summary>
        /// The sprite height.
        /// </summary>
        public int SpriteHeight
        {
            get { return m_iHeight; }
            set { m_iHeight = value; }
        }

        /// <summary>
        /// The sheet name
        /// </summary>
        public string Name
        {
            get { return m_cName; }
            // Re-keys the sheet in Manager.Sprite.Sheets: the entry under the old name is removed
            // before the sheet is added under the new one. Assigning Name to a sheet made by the
            // texture constructor is therefore what registers it there.
            set { Manager.Sprite.Sheets.Remove(m_cName); m_cName = value; Manager.Sprite.Sheets.Add(m_cName, this); }
        }

        /// <summary>
        /// The sheet texture.
        /// </summary>
        public Texture2D Texture
        {
            get { return m_texture; }
            set
            {
                m_texture = value;
                // Integer division keeps only whole cells, e.g. a 200-pixel-wide texture with
                // 64-pixel cells gives 3 columns. SpriteWidth and SpriteHeight must be nonzero
                // before a texture is assigned, as on a sheet from the name-only constructor, or
                // this divides by zero.
                m_iWidthSprites = m_texture.Width / m_iWidth;
                m_iHeightSprites = m_texture.Height / m_iHeight;
            }
        }

        /// <summary>
        /// Offset xy, to change the pivot point of the sprite when drawing.
        /// </summary>
        public Vector2 Offset
        {
            get
            {
                return m_offset;
            }
            set
            {
                m_offset = value;
            }
        }

        /// <summary>
        /// Added to the pivot in every Draw, in source-pixel units, after the origin type has been
        /// applied; Save and the XML constructor carry it as OffsetX and OffsetY.
        /// </summary>
        private Vector2 m_offset = Vector2.Zero;

        //Variables.

        private Texture2D m_texture;
        /// <summary>
        /// Pixel size of one cell on the texture.
        /// </summary>
        private int m_iWidth;
        private int m_iHeight;
        /// <summary>
        /// Number of whole cells across and down the texture; Draw wraps frames onto the next row
        /// using the column count.
        /// </summary>
        private int m_iWidthSprites;
        private int m_iHeightSprites;
        private string m_cName;
        /// <summary>
        /// Content asset name the texture was loaded from, written back by Save.
        /// </summary>
        private string m_cAssetName;

        /// <summary>
        /// Creates a sprite sheet from the passed object.
        /// </summary>
        /// <param name="texture">The texture object to use.</param>
        /// <param name="width">The width of the sprite.</param>
        /// <param name="height">The height of the sprite.</param>
        public SpriteSheet(Texture2D texture, int width, int height)
        {
            m_texture = texture;
            m_iWidth = width;
            m_iHeight = height;

            m_cName = "NULL";
            m_cAssetName = "NULL";

            // Divides by the cell size, so a zero width or height fails here just as in the
            // Texture setter.
            m_iWidthSprites = m_texture.Width / m_iWidth;
            m_iHeightSprites = m_texture.Height / m_iHeight;
        }

        /// <summary>
        /// Creates an empty sprite sheet with the passed name.
        /// </summary>
        public SpriteSheet(string name)
        {
            // Starts with no texture and a zero cell size, so SpriteWidth and SpriteHeight have to
            // be set before Texture. Unlike the XML constructor, this one does not add the sheet
            // to Manager.Sprite.Sheets.
            m_texture = null;
            m_iWidth = 0;
            m_iHeight = 0;
            m_cName = name;
            m_cAssetName = "NULL";
            m_iWidthSprites = 0;
            m_iHeightSprites = 0;
        }

        /// <summary>
        /// Creates a sprite sheet from the passed xml node.
        /// </summary>
        /// <param name="node">The xml node to use.</param>
        public SpriteSheet(XmlNode node)
        {
            string sheetName = "";
            bool autoSprite = false;

            //Loop through the attributes.
            foreach (XmlAttribute attribute in node.Attributes)
            {
                // Attributes may come in any order; the grid counts and the registration, which
                // depend on several of them, happen after the loop. Unknown attribute names are
                // ignored.
                switch (attribute.Name)
                {
                    case "Name":
                        {
                            sheetName = attribute.Value;
                            m_cName = attribute.Value;
                            break;
                        }

                    case "AssetName":
                        {
                            // Loads the texture through the content manager as soon as the
                            // attribute is seen. The node needs AssetName, SpriteWidth and
                            // SpriteHeight for the grid computation after the loop to succeed.
                            m_texture = Manager.Content.Game.Load<Texture2D>(attribute.Value);
                            m_cAssetName = attribute.Value;
                            break;
                        }
                    case "SpriteWidth":
                        {
                            m_iWidth = Convert.ToInt32(attribute.Value);
                            break;
                        }
                    case "SpriteHeight":
                        {
                            m_iHeight = Convert.ToInt32(attribute.Value);
                            break;
                        }
                    case "OffsetX":
                        {
                            // Parsed with the current culture by Convert.ToSingle, matching how
                            // Save formats it with ToString.
                            m_offset.X = Convert.ToSingle(attribute.Value);
                            break;
                        }
                    case "OffsetY":
                        {
                            m_offset.Y = Convert.ToSingle(attribute.Value);
                            break;
                        }
                    case "AutoSprite":
                        {
                            // bool.Parse accepts only true or false, case-insensitively; other
                            // text throws FormatException.
                            autoSprite = bool.Parse(attribute.Value);
                            break;
                        }
                }
            }

            m_iWidthSprites = m_texture.Width / m_iWidth;
            m_iHeightSprites = m_texture.Height / m_iHeight;

            // Registers the sheet under the name read from the node.
            Manager.Sprite.Sheets.Add(sheetName, this);

            // Builds a sprite with the sheet's name and a single BASE animation drawn from this
            // sheet, so the sheet can be drawn as a sprite without a separate sprite definition.
            // Save writes no AutoSprite attribute, so a saved sheet reloads without this sprite.
            if (autoSprite)
            {
                Sprite sprite = new Sprite(sheetName);
                SpriteAnimation tempAnimation = new SpriteAnimation(sprite, "BASE");
                tempAnimation.Sheet = sheetName;
                sprite.Animations["BASE"] = tempAnimation;
                Manager.Sprite.Sprites.Add(sheetName, sprite);
            }
        }

        /// <summary>
        /// Draws a sprite from the sheet.
        /// </summary>
        /// <param name="sourcePosition">The index in the sheet.</param>
        /// <param name="destinationRectangle">The destination rectangle to draw the sprite to.</param>
        /// <param name="rotation">The sprite rotation.</param>
        /// <param name="depth">The sprite depth.</param>
        /// <param name="colorTint">The sprite color.</param>
        public void Draw(IntVector2 sourcePosition, ref SingleRectangle destinationRectangle, int frameNumber, float rotation, float depth, float cameraDistance, Color colorTint, SpriteOriginType origin, bool cameraRelative, SpriteEffects flipEffect)
        {
            //Build the destination rectangle and the vectors.
            Rectangle xnaDestinationRectangle = new Rectangle();

            // Advances frameNumber cells in reading order from sourcePosition, wrapping onto the
            // next row at m_iWidthSprites. With 4 columns, start (2,0) and frame 5: 2+5 reaches 4,
            // so the row becomes 1 and 2 cells are consumed, leaving 3; X then becomes 3, giving
            // cell (3,1). A frame of zero or less keeps the start cell.
            while (frameNumber > 0)
            {
                // Reaching the column count exactly also wraps, so (2,0) plus 2 frames ends at
                // (0,1).
                if (sourcePosition.X + frameNumber >= m_iWidthSprites)
                {
                    sourcePosition.Y++;
                    frameNumber -= (m_iWidthSprites - sourcePosition.X);
                    sourcePosition.X = 0;
                }
                else
                {
                    sourcePosition.X += frameNumber;
                    frameNumber = 0;
                    break;
                }
            }

            // Converts the cell index to a pixel rectangle, e.g. cell (3,1) with 64x64 cells
            // starts at (192,64).
            Rectangle source = new Rectangle(sourcePosition.X * m_iWidth, sourcePosition.Y * m_iHeight, m_iWidth, m_iHeight);
            // Pivot in source-texture pixels passed to SpriteBatch.Draw; it stays at the top-left
            // unless rotation is nonzero or Offset is set.
            Vector2 origin2 = new Vector2(0);

            //Build the correct sprite origin stuff.
            if (rotation == 0)
            {
                // Without rotation, the pivot is applied by shifting the destination rectangle
                // itself, in the caller's units before the camera mapping. Because the rectangle
                // is passed by ref, the caller sees it moved; for Middle, X 10 and width 2 become
                // X 9.
                if (origin != SpriteOriginType.TopLeft)
                {
                    if (origin == SpriteOriginType.TopMiddle)
                        destinationRectangle.X = destinationRectangle.X - destinationRectangle.Width / 2;
                    else if (origin == SpriteOriginType.TopRight)
                        destinationRectangle.X = destinationRectangle.X - destinationRectangle.Width;
                    else if (origin == SpriteOriginType.Left)
                        destinationRectangle.Y = destinationRectangle.Y - destinationRectangle.Height / 2;
                    else if (origin == SpriteOriginType.Middle)
                    {
                        destinationRectangle.X = destinationRectangle.X - destinationRectangle.Width / 2;
                        destinationRectangle.Y = destinationRectangle.Y - destinationRectangle.Height / 2;
                    }
                    else if (origin == SpriteOriginType.Right)
                    {
                        destinationRectangle.X = destinationRectangle.X - destinationRectangle.Width;
                        destinationRectangle.Y = destinationRectangle.Y - destinationRectangle.Height / 2;
                    }
                    else if (origin == SpriteOriginType.BottomLeft)
                        destinationRectangle.Y = destinationRectangle.Y - destinationRectangle.Height;
                    else if (origin == SpriteOriginType.BottomMiddle)
                    {
                        destinationRectangle.X = destinationRectangle.X - destinationRectangle.Width / 2;
                        destinationRectangle.Y = destinationRectangle.Y - destinationRectangle.Height;
                    }
                    else if (origin == SpriteOriginType.BottomRight)
                    {
                        destinationRectangle.X = destinationRectangle.X - destinationRectangle.Width;
                        destinationRectangle.Y = destinationRectangle.Y - destinationRectangle.Height;
                    }
                }
            }
            else
            {
                if (origin != SpriteOriginType.TopLeft)
                {
                    // With rotation, the pivot has to be given to SpriteBatch.Draw so the sprite
                    // turns around it, and the destination rectangle is left in place. The pivot
                    // is measured in source pixels of one cell, e.g. Middle on 64x64 cells is
                    // (32,32).
                    if (origin == SpriteOriginType.TopMiddle) origin2.X = m_iWidth / 2.0f;
                    else if (origin == SpriteOriginType.TopRight) origin2.X = m_iWidth;
                    else if (origin == SpriteOriginType.Left) origin2.Y = m_iHeight / 2.0f;
                    else if (origin == SpriteOriginType.Middle) { origin2.X = m_iWidth / 2.0f; origin2.Y = m_iHeight / 2.0f; }
                    else if (origin == SpriteOriginType.Right) { origin2.X = m_iWidth; origin2.Y = m_iHeight / 2.0f; }
                    else if (origin == SpriteOriginType.BottomLeft) origin2.Y = m_iHeight;
                    else if (origin == SpriteOriginType.BottomMiddle) { origin2.X = m_iWidth / 2.0f; origin2.Y = m_iHeight; }
                    else if (origin == SpriteOriginType.BottomRight) { origin2.X = m_iWidth; origin2.Y = m_iHeight; }
                }
            }
            
            // Offset is added in both branches, so even with zero rotation it moves the drawn
            // sprite through SpriteBatch.Draw on top of any rectangle shift.
            origin2 = origin2 + m_offset;

            //Build the destination rectangle.
            Camera activeCamera = Manager.Camera.ActiveCamera;

            // Camera-relative coordinates are world units where one unit spans the viewport height
            // at zoom 1, measured from the camera position and centred on the viewport. The
            // screen-space branch also reads the active camera's viewport, so an active camera is
            // needed either way.
            if (cameraRelative == true)
            {
                if (cameraDistance != 0) //Adjust for camera distance.
                {
                    // Blends zoom toward 1 and the camera offset toward none: a distance of 0
                    // gives normal camera behaviour, 1 ignores both zoom and camera movement, and
                    // values in between give parallax. With zoom 2 and distance 0.5, modZoom is
                    // 1.5 and only half of the camera position is subtracted.
                    float modZoom = activeCamera.Zoom + (1.0f - activeCamera.Zoom) * cameraDistance;
                    xnaDestinationRectangle.X = (int)(activeCamera.Viewport.Height * ((destinationRectangle.X - activeCamera.GlobalPosition.X + activeCamera.GlobalPosition.X * cameraDistance) * modZoom) + (activeCamera.Viewport.Width / 2));
                    xnaDestinationRectangle.Y = (int)(activeCamera.Viewport.Height * ((destinationRectangle.Y - activeCamera.GlobalPosition.Y + activeCamera.GlobalPosition.Y * cameraDistance) * modZoom) + (activeCamera.Viewport.Height / 2));
                    // Subtracting 0.5 before truncation and then adding 1 rounds positive sizes to
                    // the nearest pixel with a minimum of one, e.g. 60.3 gives 60 and 60.7 gives
                    // 61.
                    xnaDestinationRectangle.Width = (int)(activeCamera.Viewport.Height * destinationRectangle.Width * modZoom - 0.5f) + 1;
                    xnaDestinationRectangle.Height = (int)(activeCamera.Viewport.Height * destinationRectangle.Height * modZoom - 0.5f) + 1;
                }
                else //Normal z order.
                {
                    // Example: on an 800x600 viewport at zoom 1 with the camera at the origin, X
                    // 0.5 maps to 600*0.5 + 400 = 700 pixels.
                    xnaDestinationRectangle.X = (int)(activeCamera.Viewport.Height * ((destinationRectangle.X - activeCamera.GlobalPosition.X) * activeCamera.Zoom)) + (activeCamera.Viewport.Width / 2);
                    xnaDestinationRectangle.Y = (int)(activeCamera.Viewport.Height * ((destinationRectangle.Y - activeCamera.GlobalPosition.Y) * activeCamera.Zoom)) + (activeCamera.Viewport.Height / 2);
                    // Truncates, then adds one pixel, so a width of 0.1 at zoom 1 on a
                    // 600-pixel-high viewport becomes 61.
                    xnaDestinationRectangle.Width = (int)(activeCamera.Viewport.Height * destinationRectangle.Width * activeCamera.Zoom) + 1;
                    xnaDestinationRectangle.Height = (int)(activeCamera.Viewport.Height * destinationRectangle.Height * activeCamera.Zoom) + 1;
                }
            }
            else
            {
                // Screen-space coordinates are fractions of the viewport, X of its width and Y of
                // its height; Convert.ToInt32 rounds to the nearest integer, with halves going to
                // even.
                xnaDestinationRectangle.X = Convert.ToInt32(activeCamera.Viewport.Width * destinationRectangle.X);
                xnaDestinationRectangle.Y = Convert.ToInt32(activeCamera.Viewport.Height * destinationRectangle.Y);

                // With both sizes nonzero, each is a fraction of the viewport. A zero in one
                // dimension derives that size from the cell's aspect ratio: 64x32 cells with width
                // 0.1 of an 800-pixel viewport give 80 by 40 pixels. If both are zero, the
                // rectangle keeps zero size.
                if (destinationRectangle.Width != 0 && destinationRectangle.Height != 0)
                {
                    xnaDestinationRectangle.Width = Convert.ToInt32(activeCamera.Viewport.Width * destinationRectangle.Width);
                    xnaDestinationRectangle.Height = Convert.ToInt32(activeCamera.Viewport.Height * destinationRectangle.Height);
                }
                else
                {
                    //Scale the destination to the largest dimension if it is relative.
                    if (destinationRectangle.Width != 0)
                    {
                        xnaDestinationRectangle.Width = Convert.ToInt32(activeCamera.Viewport.Width * destinationRectangle.Width);
                        float ratio = m_iHeight / Convert.ToSingle(m_iWidth);
                        xnaDestinationRectangle.Height = Convert.ToInt32(xnaDestinationRectangle.Width * ratio);
                    }
                    else if (destinationRectangle.Height != 0)
                    {
                        xnaDestinationRectangle.Height = Convert.ToInt32(activeCamera.Viewport.Height * destinationRectangle.Height);
                        float ratio = m_iWidth / Convert.ToSingle(m_iHeight);
                        xnaDestinationRectangle.Width = Convert.ToInt32(xnaDestinationRectangle.Height * ratio);
                    }
                }
            }

            // Draws inside an already open batch when there is one, taking that batch's sort and
            // blend settings; the graphic batch is checked first, then the GUI batch. Otherwise it
            // opens its own immediate, non-premultiplied batch around this single draw.
            if (Manager.Graphic.IsDrawing == false)
            {
                if (Manager.GUI.IsDrawing == false)
                {
                    Manager.Graphic.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                    Manager.Graphic.SpriteBatch.Draw(m_texture, xnaDestinationRectangle, source, colorTint, rotation, origin2, flipEffect, depth);
                    Manager.Graphic.SpriteBatch.End();
                }
                else
                    Manager.GUI.SpriteBatch.Draw(m_texture, xnaDestinationRectangle, source, colorTint, rotation, origin2, flipEffect, depth);
            }
            else
                Manager.Graphic.SpriteBatch.Draw(m_texture, xnaDestinationRectangle, source, colorTint, rotation, origin2, flipEffect, depth);
        }

        /// <summary>
        /// Saves the sprite sheet to the stream.
        /// </summary>
        /// <param name="writer">The stream writer to use.</param>
        public void Save(XmlTextWriter writer)
        {
            // Produces one empty SpriteSheet element whose attribute names match the cases in the
            // XML constructor, so the output can be read back through it.
            writer.WriteStartElement("SpriteSheet");
            writer.WriteAttributeString("Name", m_cName);
            writer.WriteAttributeString("AssetName", m_cAssetName);
            writer.WriteAttributeString("SpriteWidth", m_iWidth.ToString());
            writer.WriteAttributeString("SpriteHeight", m_iHeight.ToString());
            writer.WriteAttributeString("OffsetX", m_offset.X.ToString());
            writer.WriteAttributeString("OffsetY", m_offset.Y.ToString());
            writer.WriteEndElement();
        }
    }
}
