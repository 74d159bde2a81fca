/*
 * Loads tile definitions from an XML string and keeps them in a two-level map, keyed first by
 * theme name and then by tile name. LoadTilesFromXML takes the string from the game content
 * manager and walks Tiles, then Theme, then Tile elements. For each Theme and Tile it reads the
 * Name attribute, and it builds each Objects.Tile from its own XML node and its theme name.
 */
#region Using declarations

using Microsoft.Xna.Framework;

using System.Collections.Generic;

using System.Xml;
using XNaN.Objects;
using XNaN.Managers;

#endregion

namespace XNaN.Managers
{
	public class Tile
	{
		#region Variables

		private Dictionary<string, Dictionary<string, Objects.Tile>> m_tiles = new Dictionary<string, Dictionary<string, Objects.Tile>>();
		public Dictionary<string, Dictionary<string, Objects.Tile>> Tiles { get { return m_tiles; } }

		#endregion

		#region Constructors

		public Tile()
			: base()
		{

		}

		#endregion

		#region Methods

		public void LoadTilesFromXML(string contentPath)
		{
			XmlDocument document = new XmlDocument();
			// External resources such as a DTD are not resolved while parsing, so the XML is read
			// from the loaded string alone.
			document.XmlResolver = null;
			// The content asset is loaded as a plain string and parsed here, not read from a file
			// path.
			document.LoadXml(Manager.Content.Game.Load<string>(contentPath));

			foreach (XmlNode child in document.ChildNodes)
			{
				if (child.Name == "Tiles")
				{
					foreach (XmlNode innerChild in child)
					{
						if (innerChild.Name == "Theme")
						{
							string themeName = "";
							foreach (XmlAttribute attribute in innerChild.Attributes)
							{
								switch (attribute.Name)
								{
									case "Name":
										themeName = attribute.Value;
										break;

									default:
										break;
								}
							}

							// A new inner map replaces any earlier one for the same theme name,
							// including one from an earlier call. A Theme without a Name attribute
							// is stored under the empty key.
							m_tiles[themeName] = new Dictionary<string, Objects.Tile>();

							foreach (XmlNode tile in innerChild)
							{
								if (tile.Name == "Tile")
								{
									string tileName = "";
									foreach (XmlAttribute attribute in tile.Attributes)
									{
										switch (attribute.Name)
										{
											case "Name":
												tileName = attribute.Value;
												break;

											default:
												break;
										}
									}

									// A Tile without a Name is skipped. Dictionary.Add throws
									// ArgumentException if the same tile name appears twice within
									// one theme.
									if (tileName != "")
										m_tiles[themeName].Add(tileName, new Objects.Tile(tile, themeName));
								}
							}
						}
					}
				}
			}
		}

		#endregion
	}
}
