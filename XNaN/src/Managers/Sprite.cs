/*
 * Acts as a central registry of sprite sheets and template sprites, each keyed by name. Sheets are
 * loaded from game content, from engine content, or from an XML description, and a template can be
 * given a single BASE animation over the sheet. GetSpriteCopy builds a new Sprite from a stored
 * template for callers.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using XNaN.Graphics;

namespace XNaN.Managers
{
	public class Sprite
	{
		//variables
		private Dictionary<string, SpriteSheet> m_sheets = new Dictionary<string, SpriteSheet>();
		private Dictionary<string, Graphics.Sprite> m_sprites = new Dictionary<string, Graphics.Sprite>();

		public Dictionary<string, SpriteSheet> Sheets
		{
			get { return m_sheets; }
		}

		public Dictionary<string, Graphics.Sprite> Sprites
		{
			get { return m_sprites; }
		}

		public Sprite()
		{

		}

		//copy to sprite to save memory
		public void LoadSpriteSheet(string name, string assetName, int width, int height, bool createBase)
		{
			SpriteSheet sheet = new SpriteSheet(name);
			sheet.SpriteWidth = width;
			sheet.SpriteHeight = height;
			sheet.Texture = Manager.Content.Game.Load<Texture2D>(assetName);

			// Writes through Manager.Sprite rather than through this instance. Names must be
			// unique, since Dictionary.Add throws on a duplicate key.
			Manager.Sprite.Sheets.Add(name, sheet);

			if (createBase)
			{
				Graphics.Sprite sprite = new Graphics.Sprite(name);

				// The constructor already adds the animation under BASE, and the indexer then
				// stores the same object again. Sheet looks up the sheet registered just above,
				// which is why the sheet is added first.
				SpriteAnimation animation = new SpriteAnimation(sprite, "BASE");
				animation.Sheet = name;
				sprite.Animations["BASE"] = animation;

				Manager.Sprite.Sprites.Add(name, sprite);
			}
		}

		internal void LoadSpriteSheetEngine(string name, string assetName, int width, int height, bool createBase)
		{
			SpriteSheet sheet = new SpriteSheet(name);
			sheet.SpriteWidth = width;
			sheet.SpriteHeight = height;
			// Same as LoadSpriteSheet, except the texture comes from the engine's content manager.
			sheet.Texture = Manager.Content.Engine.Load<Texture2D>(assetName);

			Manager.Sprite.Sheets.Add(name, sheet);

			if (createBase)
			{
				Graphics.Sprite sprite = new Graphics.Sprite(name);

				SpriteAnimation animation = new SpriteAnimation(sprite, "BASE");
				animation.Sheet = name;
				sprite.Animations["BASE"] = animation;

				Manager.Sprite.Sprites.Add(name, sprite);
			}
		}

		public void LoadSpriteSheetFromXML(string assetName, bool fromContent)
		{
			XmlDocument document = new XmlDocument();
			// With no resolver, external entities and DTDs are not fetched while parsing.
			document.XmlResolver = null;

			if (fromContent)
			{
				// Here the content asset is a string holding XML text; in the other branch,
				// assetName is a file path.
				document.LoadXml(Manager.Content.Game.Load<string>(assetName));
			}
			else
			{
				document.Load(assetName);
			}

			XmlNode spriteSheets = document.DocumentElement;

			foreach (XmlNode node in spriteSheets)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					if (node.Name == "SpriteSheet")
					{
						// Only element children named SpriteSheet or Sprite are handled, and all
						// others are ignored. The constructed objects are not kept here.
						new SpriteSheet(node);
					}
					else if (node.Name == "Sprite")
					{
						new Graphics.Sprite(node);
					}
				}
			}
		}

		public Graphics.Sprite GetSpriteCopy(string spriteName)
		{
			// Throws KeyNotFoundException for an unknown name.
			return new Graphics.Sprite(m_sprites[spriteName]);
		}
	}
}
