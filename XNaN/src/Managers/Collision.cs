/*
 * Answers spatial queries against a registry of object ids that resolve through Manager.Objects to
 * TransformObject instances. A TileMap entry is treated as a grid of blocked tiles, and any other
 * entry as one axis-aligned hit box centred at its position plus offset. Movement checks test a
 * proposed move along X, along Y and along both, so the CollisionResult shows which axis is
 * blocked. Point, radius and ray queries reuse the same box geometry, and the ray query relies on
 * CheckLineIntersection for edge crossings. Every query walks the same linked list in insertion
 * order, so the order of Add calls decides which object is found first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using XNaN.Objects;
using XNaN.Objects.Collision;

namespace XNaN.Managers
{
	/// <summary>
	/// Holds only the id list and the overlap tolerance; all geometry is read from the registered
	/// objects at query time, so each query sees positions as they are at the moment of the call.
	/// </summary>
	public class Collision
	{
		/// <summary>
		/// Appends to the end of the list without checking for duplicates; an id added twice is
		/// visited twice by every query.
		/// </summary>
		internal void Add(int collisionObjectId)
		{
			m_collisionObjects.AddLast(collisionObjectId);
		}

		/// <summary>
		/// Removes the first node holding this id; LinkedList.Remove ignores an id that is not
		/// registered, and a duplicated id keeps its remaining copies.
		/// </summary>
		internal void Remove(int collisionObjectId)
		{
			m_collisionObjects.Remove(collisionObjectId);
		}

		/// <summary>
		/// Counts list nodes, so a duplicated id counts once per copy.
		/// </summary>
		public int CollisonObjectsCount
		{
			get
			{
				return m_collisionObjects.Count;
			}
		}

		/// <summary>
		/// Returns null when nothing is registered or nothing is hit, otherwise a CollisionResult
		/// filled through SetX, SetY or SetDual. A maximumCheckDistanceSquared of zero disables the
		/// distance filter, a positive value keeps only candidates whose squared distance from
		/// GlobalPosition + move is strictly below it, and a negative value skips every candidate.
		/// The object being checked and any object whose IsUpdated is false are passed over.
		/// </summary>
		public CollisionResult Check(TransformObject collisionObjectToCheck, Vector2 move, float maximumCheckDistanceSquared)
		{
			Objects.Tile tile = null;
			LinkedListNode<int> current = m_collisionObjects.First;
			TransformObject transform = null;
			CollisionResult result = new CollisionResult();

			// An empty registry returns here, before the do-while would dereference a null first
			// node.
			if (current == null)
				return null;

			do
			{
				// The id must resolve to a TransformObject; the cast fails for any other object
				// type.
				transform = (TransformObject)Manager.Objects[current.Value];
				if (transform != collisionObjectToCheck && transform.IsUpdated)
				{
					if (transform is TileMap)
					{
						TileMap tilemap = (TileMap)transform;
						// Only tiles in the sections GetSections returns around the target point
						// GlobalPosition + move are tested, not the whole map.
						List<List<int>> indices = tilemap.GetSections(collisionObjectToCheck.GlobalPosition + move, 1);
						int sections = indices.Count;
						for (int section = 0; section < sections; section++)
						{
							int indicesCount = indices[section].Count();
							for (int index = 0; index < indicesCount; index++)
							{
								tile = tilemap.Get(indices[section][index]);
								if (tile.Blocked)
								{
									// Same rule as the non-tile branch: zero means no limit,
									// negative skips this tile, and positive needs the squared
									// distance from the target point to the tile centre to be
									// below the limit. Example: a limit of 1024 keeps tiles closer
									// than 32 units.
									if (maximumCheckDistanceSquared != 0.0f)
									{
										if (maximumCheckDistanceSquared <= 0.0f) continue;
										if ((collisionObjectToCheck.GlobalPosition + move - tile.CalculatedPosition).LengthSquared() >= maximumCheckDistanceSquared) continue;
									}
									// X test: the hit box is shifted by move.X only, with Y left
									// where it is now, so a hit means the horizontal part of the
									// move alone reaches this tile. It runs while no X hit is
									// stored, and again once a dual hit has been stored.
									if (!result.FoundXCheck || result.FoundDual)
									{
										// Boxes overlap when each left edge lies left of the
										// other's right edge, on both axes, with both boxes shrunk
										// by m_epsilon per side so touching edges do not count.
										// Example: a tile centred at X 16 with size 32 spans 0 to
										// 32; an object at X 30 with move.X 4, offset 0 and width
										// 8 spans 30 to 38, so 0 < 38 and 30 < 32 and X overlaps.
										// The moving box is built from Position, not
										// GlobalPosition.
										if (tile.CalculatedPosition.X - tilemap.TileSize.X / 2 + m_epsilon < collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
											collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < tile.CalculatedPosition.X + tilemap.TileSize.X / 2 - m_epsilon &&
											tile.CalculatedPosition.Y - tilemap.TileSize.Y / 2 + m_epsilon < collisionObjectToCheck.Position.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
											collisionObjectToCheck.Position.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < tile.CalculatedPosition.Y + tilemap.TileSize.Y / 2 - m_epsilon)
										{
											result.SetX(tile, new HitBox(Vector2.Zero, tilemap.TileSize), tile.CalculatedPosition);
										}
									}
									// Y test: the mirror of the X test, with the box shifted by
									// move.Y only.
									if (!result.FoundYCheck || result.FoundDual)
									{
										if (tile.CalculatedPosition.X - tilemap.TileSize.X / 2 + m_epsilon < collisionObjectToCheck.Position.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
											collisionObjectToCheck.Position.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < tile.CalculatedPosition.X + tilemap.TileSize.X / 2 - m_epsilon &&
											tile.CalculatedPosition.Y - tilemap.TileSize.Y / 2 + m_epsilon < collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
											collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < tile.CalculatedPosition.Y + tilemap.TileSize.Y / 2 - m_epsilon)
										{
											result.SetY(tile, new HitBox(Vector2.Zero, tilemap.TileSize), tile.CalculatedPosition);
										}
									}
									// Diagonal test: tried only while neither axis alone has hit
									// anything, with the box shifted by the full move. This
									// catches a corner that the move reaches only when both
									// components are applied together.
									if (!result.FoundXCheck && !result.FoundYCheck)
									{
										if (tile.CalculatedPosition.X - tilemap.TileSize.X / 2 + m_epsilon < collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
											collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < tile.CalculatedPosition.X + tilemap.TileSize.X / 2 - m_epsilon &&
											tile.CalculatedPosition.Y - tilemap.TileSize.Y / 2 + m_epsilon < collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
											collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < tile.CalculatedPosition.Y + tilemap.TileSize.Y / 2 - m_epsilon)
										{
											result.SetDual(tile, new HitBox(Vector2.Zero, tilemap.TileSize), tile.CalculatedPosition);
										}
									}
									// With an X and a Y hit stored and no dual flag, none of the
									// three tests above can run again, so scanning further cannot
									// change the result and it returns at once.
									if (result.FoundXCheck && result.FoundYCheck && !result.FoundDual)
									{
										return result;
									}
								}
							}
						}
					}
					else
					{
						// Distance is measured from GlobalPosition + move to the other object's
						// GlobalPosition, with the same meaning of zero, negative and positive
						// limits as for tiles.
						if (maximumCheckDistanceSquared == 0.0f || (maximumCheckDistanceSquared > 0.0f && (collisionObjectToCheck.GlobalPosition + move - transform.GlobalPosition).LengthSquared() < maximumCheckDistanceSquared))
						{
							if (!result.FoundXCheck || result.FoundDual)
							{
								if (transform.GlobalPosition.X + transform.HitBox.Offset.X - transform.HitBox.Size.X / 2 + m_epsilon < collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
									collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < transform.GlobalPosition.X + transform.HitBox.Offset.X + transform.HitBox.Size.X / 2 - m_epsilon &&
									transform.GlobalPosition.Y + transform.HitBox.Offset.Y - transform.HitBox.Size.Y / 2 + m_epsilon < collisionObjectToCheck.Position.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
									collisionObjectToCheck.Position.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < transform.GlobalPosition.Y + transform.HitBox.Offset.Y + transform.HitBox.Size.Y / 2 - m_epsilon)
								{
									// The other object's box is centred at GlobalPosition +
									// HitBox.Offset, but the result stores its Position.
									result.SetX(transform, transform.HitBox, transform.Position);
								}
							}
							if (!result.FoundYCheck || result.FoundDual)
							{
								if (transform.GlobalPosition.X + transform.HitBox.Offset.X - transform.HitBox.Size.X / 2 + m_epsilon < collisionObjectToCheck.Position.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
									collisionObjectToCheck.Position.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < transform.GlobalPosition.X + transform.HitBox.Offset.X + transform.HitBox.Size.X / 2 - m_epsilon &&
									transform.GlobalPosition.Y + transform.HitBox.Offset.Y - transform.HitBox.Size.Y / 2 + m_epsilon < collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
									collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < transform.GlobalPosition.Y + transform.HitBox.Offset.Y + transform.HitBox.Size.Y / 2 - m_epsilon)
								{
									result.SetY(transform, transform.HitBox, transform.Position);
								}
							}
							if (!result.FoundXCheck && !result.FoundYCheck)
							{
								if (transform.GlobalPosition.X + transform.HitBox.Offset.X - transform.HitBox.Size.X / 2 + m_epsilon < collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
									collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < transform.GlobalPosition.X + transform.HitBox.Offset.X + transform.HitBox.Size.X / 2 - m_epsilon &&
									transform.GlobalPosition.Y + transform.HitBox.Offset.Y - transform.HitBox.Size.Y / 2 + m_epsilon < collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
									collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < transform.GlobalPosition.Y + transform.HitBox.Offset.Y + transform.HitBox.Size.Y / 2 - m_epsilon)
								{
									result.SetDual(transform, transform.HitBox, transform.Position);
								}
							}
							if (result.FoundXCheck && result.FoundYCheck && !result.FoundDual)
							{
								return result;
							}
						}
					}
				}
			} while ((current = current.Next) != null);

			// After the whole list, the result is returned only if FoundXCheck or FoundYCheck is
			// set; whether a hit found only by the diagonal test reaches the caller depends on the
			// flags SetDual sets.
			if (result.FoundXCheck || result.FoundYCheck)
			{
				return result;
			}

			return null;
		}

		/// <summary>
		/// Same sweep as the overload above, except that candidates marked with avoidAttribute are
		/// ignored: tiles are tested through HasAttribute and other objects through CheckAttribute.
		/// </summary>
		public CollisionResult Check(TransformObject collisionObjectToCheck, Vector2 move, float maximumCheckDistanceSquared, string avoidAttribute)
		{
			Objects.Tile tile = null;
			LinkedListNode<int> current = m_collisionObjects.First;
			TransformObject transform = null;
			CollisionResult result = new CollisionResult();

			if (current == null)
				return null;

			do
			{
				transform = (TransformObject)Manager.Objects[current.Value];
				if (transform != collisionObjectToCheck && transform.IsUpdated)
				{
					if (transform is TileMap)
					{
						TileMap tilemap = (TileMap)transform;
						List<List<int>> indices = tilemap.GetSections(collisionObjectToCheck.GlobalPosition + move, 1);
						int sections = indices.Count;
						for (int section = 0; section < sections; section++)
						{
							int indicesCount = indices[section].Count();
							for (int index = 0; index < indicesCount; index++)
							{
								tile = tilemap.Get(indices[section][index]);
								// A blocked tile carrying avoidAttribute is treated as open.
								if (tile.Blocked && !tile.HasAttribute(avoidAttribute))
								{
									if (maximumCheckDistanceSquared != 0.0f)
									{
										if (maximumCheckDistanceSquared <= 0.0f) continue;
										if ((collisionObjectToCheck.GlobalPosition + move - tile.CalculatedPosition).LengthSquared() >= maximumCheckDistanceSquared) continue;
									}
									if (!result.FoundXCheck || result.FoundDual)
									{
										if (tile.CalculatedPosition.X - tilemap.TileSize.X / 2 + m_epsilon < collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
											collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < tile.CalculatedPosition.X + tilemap.TileSize.X / 2 - m_epsilon &&
											tile.CalculatedPosition.Y - tilemap.TileSize.Y / 2 + m_epsilon < collisionObjectToCheck.Position.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
											collisionObjectToCheck.Position.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < tile.CalculatedPosition.Y + tilemap.TileSize.Y / 2 - m_epsilon)
										{
											result.SetX(tile, new HitBox(Vector2.Zero, tilemap.TileSize), tile.CalculatedPosition);
										}
									}
									if (!result.FoundYCheck || result.FoundDual)
									{
										if (tile.CalculatedPosition.X - tilemap.TileSize.X / 2 + m_epsilon < collisionObjectToCheck.Position.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
											collisionObjectToCheck.Position.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < tile.CalculatedPosition.X + tilemap.TileSize.X / 2 - m_epsilon &&
											tile.CalculatedPosition.Y - tilemap.TileSize.Y / 2 + m_epsilon < collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
											collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < tile.CalculatedPosition.Y + tilemap.TileSize.Y / 2 - m_epsilon)
										{
											result.SetY(tile, new HitBox(Vector2.Zero, tilemap.TileSize), tile.CalculatedPosition);
										}
									}
									if (!result.FoundXCheck && !result.FoundYCheck)
									{
										if (tile.CalculatedPosition.X - tilemap.TileSize.X / 2 + m_epsilon < collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
											collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < tile.CalculatedPosition.X + tilemap.TileSize.X / 2 - m_epsilon &&
											tile.CalculatedPosition.Y - tilemap.TileSize.Y / 2 + m_epsilon < collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
											collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < tile.CalculatedPosition.Y + tilemap.TileSize.Y / 2 - m_epsilon)
										{
											result.SetDual(tile, new HitBox(Vector2.Zero, tilemap.TileSize), tile.CalculatedPosition);
										}
									}
									if (result.FoundXCheck && result.FoundYCheck && !result.FoundDual)
									{
										return result;
									}
								}
							}
						}
					}
					else
					{
						// For non-tile objects the distance filter runs before the attribute
						// check.
						if (maximumCheckDistanceSquared == 0.0f || (maximumCheckDistanceSquared > 0.0f && (collisionObjectToCheck.GlobalPosition + move - transform.GlobalPosition).LengthSquared() < maximumCheckDistanceSquared))
						{
							// Objects for which CheckAttribute returns true for avoidAttribute are
							// skipped; the three axis tests below match the first overload.
							if (!transform.CheckAttribute(avoidAttribute))
							{
								if (!result.FoundXCheck || result.FoundDual)
								{
									if (transform.GlobalPosition.X + transform.HitBox.Offset.X - transform.HitBox.Size.X / 2 + m_epsilon < collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
										collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < transform.GlobalPosition.X + transform.HitBox.Offset.X + transform.HitBox.Size.X / 2 - m_epsilon &&
										transform.GlobalPosition.Y + transform.HitBox.Offset.Y - transform.HitBox.Size.Y / 2 + m_epsilon < collisionObjectToCheck.Position.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
										collisionObjectToCheck.Position.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < transform.GlobalPosition.Y + transform.HitBox.Offset.Y + transform.HitBox.Size.Y / 2 - m_epsilon)
									{
										result.SetX(transform, transform.HitBox, transform.Position);
									}
								}
								if (!result.FoundYCheck || result.FoundDual)
								{
									if (transform.GlobalPosition.X + transform.HitBox.Offset.X - transform.HitBox.Size.X / 2 + m_epsilon < collisionObjectToCheck.Position.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
										collisionObjectToCheck.Position.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < transform.GlobalPosition.X + transform.HitBox.Offset.X + transform.HitBox.Size.X / 2 - m_epsilon &&
										transform.GlobalPosition.Y + transform.HitBox.Offset.Y - transform.HitBox.Size.Y / 2 + m_epsilon < collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
										collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < transform.GlobalPosition.Y + transform.HitBox.Offset.Y + transform.HitBox.Size.Y / 2 - m_epsilon)
									{
										result.SetY(transform, transform.HitBox, transform.Position);
									}
								}
								if (!result.FoundXCheck && !result.FoundYCheck)
								{
									if (transform.GlobalPosition.X + transform.HitBox.Offset.X - transform.HitBox.Size.X / 2 + m_epsilon < collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
										collisionObjectToCheck.Position.X + move.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < transform.GlobalPosition.X + transform.HitBox.Offset.X + transform.HitBox.Size.X / 2 - m_epsilon &&
										transform.GlobalPosition.Y + transform.HitBox.Offset.Y - transform.HitBox.Size.Y / 2 + m_epsilon < collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
										collisionObjectToCheck.Position.Y + move.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < transform.GlobalPosition.Y + transform.HitBox.Offset.Y + transform.HitBox.Size.Y / 2 - m_epsilon)
									{
										result.SetDual(transform, transform.HitBox, transform.Position);
									}
								}
								if (result.FoundXCheck && result.FoundYCheck && !result.FoundDual)
								{
									return result;
								}
							}
						}
					}
				}
			} while ((current = current.Next) != null);

			if (result.FoundXCheck || result.FoundYCheck)
			{
				return result;
			}

			return null;
		}

		/// <summary>
		/// Places the hit box of collisionObjectToCheck at position, ignoring the object's own
		/// location, and returns the first overlapping blocked tile or box in list order, or null.
		/// position is passed by ref but never written, and no separate axis tests are made.
		/// </summary>
		public HitTestResult CheckOne(TransformObject collisionObjectToCheck, ref Vector2 position, float maximumCheckDistanceSquared)
		{
			Objects.Tile tile = null;
			LinkedListNode<int> current = m_collisionObjects.First;
			TransformObject transform = null;

			if (current == null)
				return null;

			do
			{
				transform = (TransformObject)Manager.Objects[current.Value];
				if (transform != collisionObjectToCheck && transform.IsUpdated)
				{
					if (transform is TileMap)
					{
						TileMap tilemap = (TileMap)transform;
						// Sections are looked up around position itself rather than around the
						// object's current location.
						List<List<int>> indices = tilemap.GetSections(position, 1);
						int sections = indices.Count;
						for (int section = 0; section < sections; section++)
						{
							int indicesCount = indices[section].Count();
							for (int index = 0; index < indicesCount; index++)
							{
								tile = tilemap.Get(indices[section][index]);
								if (tile.Blocked)
								{
									if (maximumCheckDistanceSquared != 0.0f)
									{
										if (maximumCheckDistanceSquared <= 0.0f) continue;
										if ((position - tile.CalculatedPosition).LengthSquared() >= maximumCheckDistanceSquared) continue;
									}
									// Same shrunk-edge overlap test as in Check, with the box
									// centred at position + HitBox.Offset.
									if (tile.CalculatedPosition.X - tilemap.TileSize.X / 2 + m_epsilon < position.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
										position.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < tile.CalculatedPosition.X + tilemap.TileSize.X / 2 - m_epsilon &&
										tile.CalculatedPosition.Y - tilemap.TileSize.Y / 2 + m_epsilon < position.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
										position.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < tile.CalculatedPosition.Y + tilemap.TileSize.Y / 2 - m_epsilon)
									{
										// Returns immediately, so the first tile in section order,
										// or an earlier registered object, wins over any later
										// overlap.
										return new HitTestResult(tile.CalculatedPosition, tile, new HitBox(Vector2.Zero, tilemap.TileSize));
									}
								}
							}
						}
					}
					else
					{
						if (maximumCheckDistanceSquared == 0.0f || (maximumCheckDistanceSquared > 0.0f && (position - transform.GlobalPosition).LengthSquared() < maximumCheckDistanceSquared))
						{
							if (transform.GlobalPosition.X + transform.HitBox.Offset.X - transform.HitBox.Size.X / 2 + m_epsilon < position.X + collisionObjectToCheck.HitBox.Offset.X + collisionObjectToCheck.HitBox.Size.X / 2 - m_epsilon &&
								position.X + collisionObjectToCheck.HitBox.Offset.X - collisionObjectToCheck.HitBox.Size.X / 2 + m_epsilon < transform.GlobalPosition.X + transform.HitBox.Offset.X + transform.HitBox.Size.X / 2 - m_epsilon &&
								transform.GlobalPosition.Y + transform.HitBox.Offset.Y - transform.HitBox.Size.Y / 2 + m_epsilon < position.Y + collisionObjectToCheck.HitBox.Offset.Y + collisionObjectToCheck.HitBox.Size.Y / 2 - m_epsilon &&
								position.Y + collisionObjectToCheck.HitBox.Offset.Y - collisionObjectToCheck.HitBox.Size.Y / 2 + m_epsilon < transform.GlobalPosition.Y + transform.HitBox.Offset.Y + transform.HitBox.Size.Y / 2 - m_epsilon)
							{
								// Records the object's Position rather than its GlobalPosition.
								return new HitTestResult(transform.Position, transform, transform.HitBox);
							}
						}
					}
				}
			} while ((current = current.Next) != null);

			return null;
		}

		/// <summary>
		/// Collects every blocked tile and every other registered object near position into a new
		/// list, which is empty rather than null when nothing qualifies. Unlike the other queries
		/// it skips no object by IsUpdated and has no object to exclude.
		/// </summary>
		public void CheckClose(ref Vector2 position, float distance, out List<RayCollisionResult> result)
		{
			result = new List<RayCollisionResult>();

			LinkedListNode<int> current = m_collisionObjects.First;
			TransformObject transform = null;
			if (current == null)
				return;

			do
			{
				transform = (TransformObject)Manager.Objects[current.Value];
				if (transform is TileMap)
				{
					TileMap tilemap = (TileMap)transform;		
					// Scans every tile of the map rather than the sections Check uses; null
					// entries in Tiles are skipped.
					ReadOnlyCollection<Objects.Tile> tiles = tilemap.Tiles;
					for (int index = 0; index < tiles.Count; index++)
					{
						if (tiles[index] != null)
						{
							if (tiles[index].Blocked)
							{
								// The radius is widened by the tile diagonal: squared distance
								// must be below distance² + TileSize.LengthSquared(). Example:
								// distance 10 with 32x32 tiles gives 100 + 2048 = 2148, so tile
								// centres up to about 46.3 units away are included.
								if ((tiles[index].CalculatedPosition - position).LengthSquared() < distance * distance + tilemap.TileSize.LengthSquared())
								{
									result.Add(new RayCollisionResult(tiles[index], new HitBox(Vector2.Zero, tilemap.TileSize), tiles[index].CalculatedPosition));
								}
							}
						}
					}
				}
				else
				{
					// Measured from the box centre GlobalPosition + HitBox.Offset, with the same
					// widening by the HitBox.Size diagonal; the result records GlobalPosition.
					if ((transform.GlobalPosition + transform.HitBox.Offset - position).LengthSquared() < distance * distance + transform.HitBox.Size.LengthSquared())
					{
						result.Add(new RayCollisionResult(transform, transform.HitBox, transform.GlobalPosition));
					}
				}
			} while ((current = current.Next) != null);
		}

		/// <summary>
		/// Intersects the segment from start to end with the four edges of every ray-queryable box
		/// and returns true when at least one hit was collected. Hits are stored in list order and
		/// edge order, not sorted by distance from start. A segment passing through a box normally
		/// yields two hits, one per crossed edge, unless onlyOnePerObject is set.
		/// maximumCheckDistanceSquared, measured from start, filters only non-tile objects; every
		/// blocked tile is tested.
		/// </summary>
		public bool CheckRay(ref Vector2 start, ref Vector2 end, out List<RayCollisionResult> result, bool onlyOnePerObject, float maximumCheckDistanceSquared)
		{
			result = new List<RayCollisionResult>();

			// Reused edge endpoints: l1 is the edge at the smaller Y, l2 at the larger Y, l3 at
			// the smaller X and l4 at the larger X.
			Vector2 l1a = Vector2.Zero;
			Vector2 l1b = Vector2.Zero;
			Vector2 l2a = Vector2.Zero;
			Vector2 l2b = Vector2.Zero;
			Vector2 l3a = Vector2.Zero;
			Vector2 l3b = Vector2.Zero;
			Vector2 l4a = Vector2.Zero;
			Vector2 l4b = Vector2.Zero;

			Vector2 intersection = Vector2.Zero;

			LinkedListNode<int> current = m_collisionObjects.First;
			TransformObject transform = null;

			if (current == null)
				return false;

			do
			{
				transform = (TransformObject)Manager.Objects[current.Value];
				// Filters on IsRayQueryable instead of IsUpdated and excludes no object.
				if (transform.IsRayQueryable)
				{
					if (transform is TileMap)
					{
						TileMap tilemap = (TileMap)transform;
						ReadOnlyCollection<Objects.Tile> tiles = tilemap.Tiles;
						for (int index = 0; index < tiles.Count; index++)
						{
							if (tiles[index] != null)
							{
								if (tiles[index].Blocked)
								{
									l1a.X = tiles[index].CalculatedPosition.X - tilemap.TileSize.X / 2;
									l1a.Y = tiles[index].CalculatedPosition.Y - tilemap.TileSize.Y / 2;
									l1b.X = tiles[index].CalculatedPosition.X + tilemap.TileSize.X / 2;
									l1b.Y = tiles[index].CalculatedPosition.Y - tilemap.TileSize.Y / 2;

									l2a.X = tiles[index].CalculatedPosition.X - tilemap.TileSize.X / 2;
									l2a.Y = tiles[index].CalculatedPosition.Y + tilemap.TileSize.Y / 2;
									l2b.X = tiles[index].CalculatedPosition.X + tilemap.TileSize.X / 2;
									l2b.Y = tiles[index].CalculatedPosition.Y + tilemap.TileSize.Y / 2;

									l3a.X = tiles[index].CalculatedPosition.X - tilemap.TileSize.X / 2;
									l3a.Y = tiles[index].CalculatedPosition.Y - tilemap.TileSize.Y / 2;
									l3b.X = tiles[index].CalculatedPosition.X - tilemap.TileSize.X / 2;
									l3b.Y = tiles[index].CalculatedPosition.Y + tilemap.TileSize.Y / 2;

									l4a.X = tiles[index].CalculatedPosition.X + tilemap.TileSize.X / 2;
									l4a.Y = tiles[index].CalculatedPosition.Y - tilemap.TileSize.Y / 2;
									l4b.X = tiles[index].CalculatedPosition.X + tilemap.TileSize.X / 2;
									l4b.Y = tiles[index].CalculatedPosition.Y + tilemap.TileSize.Y / 2;
									
									// Edges are tried in the order l1, l2, l3, l4, which sets the
									// order of hits for one box.
									if (CheckLineIntersection(ref start, ref end, ref l1a, ref l1b, out intersection))
									{
										result.Add(new RayCollisionResult(tiles[index], new HitBox(Vector2.Zero, tilemap.TileSize), intersection));
										// Inside the tile loop, continue moves to the next tile,
										// so onlyOnePerObject keeps the first hit edge of each
										// tile; a map can therefore still give one hit per crossed
										// tile.
										if (onlyOnePerObject)
										{
											continue;
										}
									}
									if (CheckLineIntersection(ref start, ref end, ref l2a, ref l2b, out intersection))
									{
										result.Add(new RayCollisionResult(tiles[index], new HitBox(Vector2.Zero, tilemap.TileSize), intersection));
										if (onlyOnePerObject)
										{
											continue;
										}
									}

									if (CheckLineIntersection(ref start, ref end, ref l3a, ref l3b, out intersection))
									{
										result.Add(new RayCollisionResult(tiles[index], new HitBox(Vector2.Zero, tilemap.TileSize), intersection));
										if (onlyOnePerObject)
										{
											continue;
										}
									}
									if (CheckLineIntersection(ref start, ref end, ref l4a, ref l4b, out intersection))
									{
										result.Add(new RayCollisionResult(tiles[index], new HitBox(Vector2.Zero, tilemap.TileSize), intersection));
									}									
								}
							}
						}
					}
					else
					{
						// Tiles never reach this distance filter; a negative limit skips every
						// non-tile object.
						if (maximumCheckDistanceSquared == 0.0f || (maximumCheckDistanceSquared > 0.0f && (start - transform.GlobalPosition).LengthSquared() < maximumCheckDistanceSquared))
						{
							l1a.X = transform.GlobalPosition.X + transform.HitBox.Offset.X - transform.HitBox.Size.X / 2;
							l1a.Y = transform.GlobalPosition.Y + transform.HitBox.Offset.Y - transform.HitBox.Size.Y / 2;
							l1b.X = transform.GlobalPosition.X + transform.HitBox.Offset.X + transform.HitBox.Size.X / 2;
							l1b.Y = transform.GlobalPosition.Y + transform.HitBox.Offset.Y - transform.HitBox.Size.Y / 2;

							l2a.X = transform.GlobalPosition.X + transform.HitBox.Offset.X - transform.HitBox.Size.X / 2;
							l2a.Y = transform.GlobalPosition.Y + transform.HitBox.Offset.Y + transform.HitBox.Size.Y / 2;
							l2b.X = transform.GlobalPosition.X + transform.HitBox.Offset.X + transform.HitBox.Size.X / 2;
							l2b.Y = transform.GlobalPosition.Y + transform.HitBox.Offset.Y + transform.HitBox.Size.Y / 2;

							l3a.X = transform.GlobalPosition.X + transform.HitBox.Offset.X - transform.HitBox.Size.X / 2;
							l3a.Y = transform.GlobalPosition.Y + transform.HitBox.Offset.Y - transform.HitBox.Size.Y / 2;
							l3b.X = transform.GlobalPosition.X + transform.HitBox.Offset.X - transform.HitBox.Size.X / 2;
							l3b.Y = transform.GlobalPosition.Y + transform.HitBox.Offset.Y + transform.HitBox.Size.Y / 2;

							l4a.X = transform.GlobalPosition.X + transform.HitBox.Offset.X + transform.HitBox.Size.X / 2;
							l4a.Y = transform.GlobalPosition.Y + transform.HitBox.Offset.Y - transform.HitBox.Size.Y / 2;
							l4b.X = transform.GlobalPosition.X + transform.HitBox.Offset.X + transform.HitBox.Size.X / 2;
							l4b.Y = transform.GlobalPosition.Y + transform.HitBox.Offset.Y + transform.HitBox.Size.Y / 2;

							if (CheckLineIntersection(ref start, ref end, ref l1a, ref l1b, out intersection))
							{
								result.Add(new RayCollisionResult(transform, transform.HitBox, intersection));
								if (onlyOnePerObject)
								{
									// Here continue sits directly in the do-while, so it jumps to
									// the loop condition and moves on to the next registered
									// object after the first hit edge.
									continue;
								}
							}
							if (CheckLineIntersection(ref start, ref end, ref l2a, ref l2b, out intersection))
							{
								result.Add(new RayCollisionResult(transform, transform.HitBox, intersection));
								if (onlyOnePerObject)
								{
									continue;
								}
							}

							if (CheckLineIntersection(ref start, ref end, ref l3a, ref l3b, out intersection))
							{
								result.Add(new RayCollisionResult(transform, transform.HitBox, intersection));
								if (onlyOnePerObject)
								{
									continue;
								}
							}
							if (CheckLineIntersection(ref start, ref end, ref l4a, ref l4b, out intersection))
							{
								result.Add(new RayCollisionResult(transform, transform.HitBox, intersection));
							}
						}
					}
				}
			} while ((current = current.Next) != null);

			// true exactly when the list is non-empty; the list is returned either way.
			if (result.Count > 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Treats both arguments as finite segments, line1Start + f * (a, c) and line2Start + m *
		/// (b, line2DeltaY), and solves for f and m; the segments cross when both fractions lie in
		/// [0, 1]. intersectionPoint stays Vector2.Zero whenever false is returned.
		/// </summary>
		public bool CheckLineIntersection(ref Vector2 line1Start, ref Vector2 line1End, ref Vector2 line2Start, ref Vector2 line2End, out Vector2 intersectionPoint)
		{
			intersectionPoint = Vector2.Zero;

			float line2DeltaY = line2End.Y - line2Start.Y;
			float a = line1End.X - line1Start.X;
			float b = line2End.X - line2Start.X;
			float c = line1End.Y - line1Start.Y;
			// d is the 2D cross product of the two direction vectors, zero when they are parallel.
			float d = line2DeltaY * a - b * c;

			// Parallel or nearly parallel segments, collinear overlap included, are reported as
			// not crossing. The threshold is absolute, so it also rejects pairs whose cross
			// product is at most 0.00001, such as two perpendicular segments 0.001 long.
			if (d < -m_epsilon || d > m_epsilon)
			{
				float startDeltaY = line1Start.Y - line2Start.Y;
				float startDeltaX = line1Start.X - line2Start.X;
				float inverse = 1.0f / d;
				// f is the fraction along line1 where the crossing lies. Example: line1 from (0,0)
				// to (10,0) and line2 from (5,-5) to (5,5) give a = 10, c = 0, b = 0, line2DeltaY
				// = 10, d = 100, startDeltaX = -5 and startDeltaY = 5, so f = (0 * 5 - 10 * -5) /
				// 100 = 0.5.
				float f = (b * startDeltaY) - (line2DeltaY * startDeltaX);
				f *= inverse;
				if (!(f < 0.0f || f > 1.0f))
				{
					// m is the fraction along line2; in the example it is (10 * 5 - 0 * -5) / 100
					// = 0.5, so the segments cross at their midpoints.
					float m = (a * startDeltaY) - (c * startDeltaX);
					m *= inverse;
					if (!(m < 0.0f || m > 1.0f))
					{
						// A crossing exactly at line1Start or at line2Start is not reported, so a
						// ray starting on an edge does not hit that edge, while an end point
						// itself, with f or m equal to 1, still counts.
						if (f != 0.0f && m != 0.0f)
						{
							// Built from line1: the example gives (0 + 0.5 * 10, 0 + 0.5 * 0) =
							// (5, 0).
							intersectionPoint.X = (line1Start.X + f * a);
							intersectionPoint.Y = (line1Start.Y + f * c);

							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Stores ids, not object references; each query resolves them through Manager.Objects at
		/// call time, in insertion order.
		/// </summary>
		private LinkedList<int> m_collisionObjects = new LinkedList<int>();
		/// <summary>
		/// Shrinks each box edge in the overlap tests, so two boxes must overlap by more than
		/// 0.00002 on both axes to collide; CheckLineIntersection also uses it as the cutoff below
		/// which segments count as parallel.
		/// </summary>
		private const float m_epsilon = 0.00001f;
	}
}
