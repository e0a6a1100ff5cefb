/*
 * Builds and tears down the grid's portal and transporter visuals from the playing stage's maps.
 * The constructor finds six template objects in the scene by name. InitLogic resets their scales
 * and clears. GeneratePortalGameObject then clones prefabs and templates onto grid cells for each
 * flagged map entry. Clones are tracked in three places: references in the shared GridSprites
 * cells, animated sprites in m_transporterFramed keyed by cell, and edge pieces in
 * m_transporterSides. Clear empties the cells through the game's transporter and then empties the
 * other two. SetFramedLoop switches the conveyor animation on or off after drawing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameTransporter
{
	private GameLogic m_gameLogic;

	/// <summary>
	/// Per-cell holders indexed [x, y], shared with the caller, so objects created here are stored
	/// into its cells and destroyed from them. Portal drawing and clearing skip a null cell; corner
	/// and line drawing assume the cell exists.
	/// </summary>
	private GridSprites[,] m_gridBackImage;

	/// <summary>
	/// Only its parent is used: portal start and end effects are attached there.
	/// </summary>
	private GameObject m_gridInstance;

	/// <summary>
	/// Templates for straight (1) and corner (2) conveyor pieces, cloned once per transporter cell.
	/// They stay hidden until a stage has portals or transporters.
	/// </summary>
	private GameObject m_TransPorterAni1;

	private GameObject m_TransPorterAni2;

	/// <summary>
	/// Edge templates cloned where a chain of transporter cells meets a jump; each clone copies its
	/// template's parent and scale.
	/// </summary>
	private GameObject m_transporterBottom;

	private GameObject m_transporterTop;

	private GameObject m_transporterLeft;

	private GameObject m_transporterRight;

	/// <summary>
	/// Every edge clone, kept so Clear can destroy them, since they are not stored on any grid
	/// cell.
	/// </summary>
	private List<GameObject> m_transporterSides = new List<GameObject>();

	/// <summary>
	/// Animated sprite per transporter cell, driven by SetFramedLoop. Dictionary.Add throws on a
	/// repeated key, so a cell cannot be drawn twice without Clear in between.
	/// </summary>
	private Dictionary<Position, FramedSprite> m_transporterFramed = new Dictionary<Position, FramedSprite>();

	public GameTransporter(GridSprites[,] gridBackImage, GameObject gridInstance)
	{
		this.m_gameLogic = GameLogic.Singleton;
		this.m_gridInstance = gridInstance;
		this.m_gridBackImage = gridBackImage;
		// GameObject.Find only returns active objects, so all six templates must be active in the
		// scene when this runs; a missing one makes the following lines throw.
		this.m_TransPorterAni1 = GameObject.Find("TransporterAnim1");
		this.m_TransPorterAni2 = GameObject.Find("TransporterAnim2");
		this.m_TransPorterAni1.gameObject.SetActive(false);
		this.m_TransPorterAni2.gameObject.SetActive(false);
		this.m_transporterBottom = GameObject.Find("TransporterBottom");
		this.m_transporterTop = GameObject.Find("TransporterTop");
		this.m_transporterLeft = GameObject.Find("TransporterLeft");
		this.m_transporterRight = GameObject.Find("TransporterRight");
	}

	public void InitLogic()
	{
		// Clones copy their template's scale, so templates are reset to unit scale before anything
		// is drawn.
		this.m_TransPorterAni1.transform.localScale = new Vector3(1f, 1f, 1f);
		this.m_TransPorterAni2.transform.localScale = new Vector3(1f, 1f, 1f);
		this.m_transporterBottom.transform.localScale = new Vector3(1f, 1f, 1f);
		this.m_transporterTop.transform.localScale = new Vector3(1f, 1f, 1f);
		this.m_transporterLeft.transform.localScale = new Vector3(1f, 1f, 1f);
		this.m_transporterRight.transform.localScale = new Vector3(1f, 1f, 1f);
		// Removes whatever a previous stage left behind.
		this.Clear();
	}

	public void Clear()
	{
		// Goes through the instance held by GameLogic.Singleton, over BlockCountX by BlockCountY
		// cells, so the grid array must be at least that large.
		for (int i = 0; i < GameLogic.BlockCountX; i++)
		{
			for (int j = 0; j < GameLogic.BlockCountY; j++)
			{
				GameLogic.Singleton.m_gameTransporter.ClearPortalObject(new Position(i, j));
			}
		}
		// Only the references are dropped here; the sprite objects themselves are destroyed with
		// their cells above.
		this.m_transporterFramed.Clear();
		for (int k = 0; k < this.m_transporterSides.Count; k++)
		{
			UnityEngine.Object.DestroyObject(this.m_transporterSides[k]);
		}
		this.m_transporterSides.Clear();
	}

	public void SetFramedLoop(bool b)
	{
		// With true, each sprite loops unless its transporter entry is stopped; with false, every
		// flag goes off. Sprites whose cell has no entry in TransporterFromMap keep their current
		// flag.
		foreach (Position position in this.m_transporterFramed.Keys)
		{
			Portal portal;
			if (GameLogic.Singleton.PlayingStageData.TransporterFromMap.TryGetValue(position.ToInt(), out portal))
			{
				if (b)
				{
					this.m_transporterFramed[position].bLoop = !portal.bStoped;
				}
				else
				{
					this.m_transporterFramed[position].bLoop = b;
				}
			}
		}
	}

	/// <summary>
	/// Returns true only when at least one transporter cell was drawn. Portals alone leave it
	/// false, and a stage with empty PortalToMap and TransporterToMap returns false without
	/// touching anything.
	/// </summary>
	public bool GeneratePortalGameObject()
	{
		bool generated = false;
		StageData playingStageData = GameLogic.Singleton.PlayingStageData;
		if (playingStageData.PortalToMap.Count > 0 || playingStageData.TransporterToMap.Count > 0)
		{
			UnityEngine.Object portalStartPrefab = Resources.Load("Effects/PortalStart");
			UnityEngine.Object portalEndPrefab = Resources.Load("Effects/PortalEnd");
			// Activating the templates also makes the clones created below active.
			this.m_TransPorterAni1.gameObject.SetActive(true);
			this.m_TransPorterAni2.gameObject.SetActive(true);
			foreach (KeyValuePair<int, Portal> portalEntry in playingStageData.PortalToMap)
			{
				// Only flag 1 entries are drawn as portals. Both ends are cleared first, so a cell
				// never holds two sets of effects.
				if (portalEntry.Value.flag == 1)
				{
					this.ClearPortalObject(new Position(portalEntry.Value.from.x, portalEntry.Value.from.y));
					this.ClearPortalObject(new Position(portalEntry.Value.to.x, portalEntry.Value.to.y));
					GridSprites gridSprites = this.m_gridBackImage[portalEntry.Value.from.x, portalEntry.Value.from.y];
					if (gridSprites != null)
					{
						gridSprites.portalFrom = (UnityEngine.Object.Instantiate(portalStartPrefab) as GameObject);
						gridSprites.portalFrom.transform.parent = this.m_gridInstance.transform.parent;
						// The start effect is shifted -50 in local y from the cell position; the
						// end effect below is shifted +70.
						gridSprites.portalFrom.transform.localPosition = new Vector3(GameLogic.GetXPos(portalEntry.Value.from.x), -GameLogic.GetYPos(portalEntry.Value.from.x, portalEntry.Value.from.y) - 50, 0f);
						gridSprites.portalFrom.transform.localScale = new Vector3(1f, 1f, 1f);
						this.m_gridBackImage[portalEntry.Value.from.x, portalEntry.Value.from.y].portalFrom = gridSprites.portalFrom;
					}
					gridSprites = this.m_gridBackImage[portalEntry.Value.to.x, portalEntry.Value.to.y];
					if (gridSprites != null)
					{
						gridSprites.portalTo = (UnityEngine.Object.Instantiate(portalEndPrefab) as GameObject);
						gridSprites.portalTo.transform.parent = this.m_gridInstance.transform.parent;
						gridSprites.portalTo.transform.localPosition = new Vector3(GameLogic.GetXPos(portalEntry.Value.to.x), -GameLogic.GetYPos(portalEntry.Value.to.x, portalEntry.Value.to.y) + 70, 0f);
						gridSprites.portalTo.transform.localScale = new Vector3(1f, 1f, 1f);
						this.m_gridBackImage[portalEntry.Value.to.x, portalEntry.Value.to.y].portalTo = gridSprites.portalTo;
					}
				}
			}
			// groupPositions collects from cells until an entry points back into one of them. That
			// closes the group, after which the list restarts and groupId moves on.
			List<Position> groupPositions = new List<Position>();
			int groupId = 1;
			foreach (KeyValuePair<int, Portal> transporterEntry in playingStageData.TransporterFromMap)
			{
				// A flag above 1 marks a transporter cell.
				if (transporterEntry.Value.flag > 1)
				{
					Position from = transporterEntry.Value.from;
					Position to = transporterEntry.Value.to;
					Portal portal;
					// TransporterToMap is keyed by destination, so this finds the entry moving
					// into this cell. If there is none, the break ends the whole drawing loop and
					// later entries stay undrawn.
					if (!playingStageData.TransporterToMap.TryGetValue(from.ToInt(), out portal))
					{
						break;
					}
					this.ClearPortalObject(from);
					Position previous = portal.from;
					// A turn happens when the previous and next cells share neither row nor
					// column. Example: previous (2,3), this (2,2), next (3,2): 2≠3 and 3≠2, so a
					// corner is drawn.
					if (previous.x != to.x && previous.y != to.y)
					{
						this.GeneratePortalCorner(from, previous, to, groupId);
					}
					else
					{
						this.GeneratePortalLine(from, previous, to, groupId);
					}
					// IsNearByBottom(a, b) means b lies at a's y+1. An edge piece is added when
					// one neighbour is adjacent and the other is not, and it goes on the edge away
					// from the adjacent one. Example: this (2,2), next (2,3), previous (5,5): a
					// top piece with a reversed arrow.
					if (this.IsNearByBottom(from, to) && !this.IsNearBy(from, previous))
					{
						this.GeneratePortalSideTop(from, true);
					}
					if (this.IsNearByBottom(from, previous) && !this.IsNearBy(from, to))
					{
						this.GeneratePortalSideTop(from, false);
					}
					if (this.IsNearByTop(from, to) && !this.IsNearBy(from, previous))
					{
						this.GeneratePortalSideBottom(from, true);
					}
					if (this.IsNearByTop(from, previous) && !this.IsNearBy(from, to))
					{
						this.GeneratePortalSideBottom(from, false);
					}
					// For left and right pieces the arrow pairing is the other way round: it is
					// reversed when the previous cell is the adjacent one.
					if (this.IsNearByRight(from, to) && !this.IsNearBy(from, previous))
					{
						this.GeneratePortalSideLeft(from, false);
					}
					if (this.IsNearByRight(from, previous) && !this.IsNearBy(from, to))
					{
						this.GeneratePortalSideLeft(from, true);
					}
					if (this.IsNearByLeft(from, to) && !this.IsNearBy(from, previous))
					{
						this.GeneratePortalSideRight(from, false);
					}
					if (this.IsNearByLeft(from, previous) && !this.IsNearBy(from, to))
					{
						this.GeneratePortalSideRight(from, true);
					}
					generated = true;
					if (!groupPositions.Contains(to))
					{
						groupPositions.Add(from);
					}
					else
					{
						groupId++;
						groupPositions.Clear();
					}
				}
			}
			// Second pass: each chain is walked by following to keys, and bProcessed is set once
			// on each cell of one full turn. A later start that reaches a processed cell stops at
			// once.
			foreach (KeyValuePair<int, Portal> chainEntry in playingStageData.TransporterFromMap)
			{
				if (chainEntry.Value.flag > 1)
				{
					int chainStart = chainEntry.Key;
					int current = chainEntry.Key;
					bool started = false;
					// The walk first finds an anchor, then marks cells until it reaches the anchor
					// again. Example: (0,0)->(1,0)->(2,0)->(0,0): the jump back to (0,0) sets the
					// anchor there, then all three cells are marked and the walk stops.
					for (;;)
					{
						Portal portal;
						// A destination with no entry of its own breaks the chain. It is logged
						// and the walk ends without marking anything further.
						if (!playingStageData.TransporterFromMap.TryGetValue(current, out portal))
						{
							Position p = Position.CreatePosition(current);
							Debug.LogError(string.Concat(new object[]
							{
								"The PortalAuto breaks at ",
								p.x,
								",",
								p.y
							}));
							break;
						}
						if (portal.bProcessed)
						{
							break;
						}
						if (!started)
						{
							// Coming back to the first cell starts marking from there.
							if (portal.to.ToInt() == chainStart)
							{
								started = true;
							}
							// A step longer than one cell on either axis is a jump, and its target
							// becomes the anchor; a diagonal step of one is not a jump.
							if (Mathf.Abs(portal.from.x - portal.to.x) > 1 || Mathf.Abs(portal.from.y - portal.to.y) > 1)
							{
								chainStart = portal.to.ToInt();
								started = true;
							}
						}
						else
						{
							portal.bProcessed = true;
							if (portal.to.ToInt() == chainStart)
							{
								break;
							}
						}
						current = portal.to.ToInt();
					}
				}
			}
			return generated;
		}
		return generated;
	}

	private bool IsNearBy(Position pos1, Position pos2)
	{
		// True only for the four orthogonal neighbours; diagonal cells and the cell itself give
		// false.
		return (pos1.x == pos2.x && Mathf.Abs(pos1.y - pos2.y) == 1) || (pos1.y == pos2.y && Mathf.Abs(pos1.x - pos2.x) == 1);
	}

	private bool IsNearByLeft(Position cur, Position left)
	{
		// Each of these four tests one exact offset in the same row or column: left lies at x-1,
		// right at x+1, top at y-1 and bottom at y+1.
		return cur.y == left.y && cur.x == left.x + 1;
	}

	private bool IsNearByRight(Position cur, Position right)
	{
		return cur.y == right.y && cur.x == right.x - 1;
	}

	private bool IsNearByTop(Position cur, Position top)
	{
		return cur.x == top.x && cur.y == top.y + 1;
	}

	private bool IsNearByBottom(Position cur, Position bottom)
	{
		return cur.x == bottom.x && cur.y == bottom.y - 1;
	}

	private void GeneratePortalSideLeft(Position pos, bool reverseArrow)
	{
		// Each edge helper clones its template under the template's parent at the cell position
		// and records the clone for Clear.
		GameObject side = GameObject.Instantiate<GameObject>(this.m_transporterLeft);
		side.name = "TransporterSideLeft_" + pos.x + "_" + pos.y;
		side.transform.parent = this.m_transporterLeft.transform.parent;
		side.transform.localScale = this.m_transporterLeft.transform.localScale;
		side.transform.localPosition = new Vector3(GameLogic.GetXPos(pos.x), -GameLogic.GetYPos(pos.x, pos.y), 0f);
		this.m_transporterSides.Add(side);
		// Needs a child named Arrow, since Transform.Find returns null without one. The arrow
		// turns 270° here, -270° on right pieces and 180° on top and bottom pieces.
		if (reverseArrow)
		{
			side.transform.Find("Arrow").localRotation = Quaternion.Euler(0f, 0f, 270f);
		}
	}

	private void GeneratePortalSideRight(Position pos, bool reverseArrow)
	{
		GameObject side = GameObject.Instantiate<GameObject>(this.m_transporterRight);
		side.name = "TransporterSideRight_" + pos.x + "_" + pos.y;
		side.transform.parent = this.m_transporterRight.transform.parent;
		side.transform.localScale = this.m_transporterRight.transform.localScale;
		side.transform.localPosition = new Vector3(GameLogic.GetXPos(pos.x), -GameLogic.GetYPos(pos.x, pos.y), 0f);
		this.m_transporterSides.Add(side);
		if (reverseArrow)
		{
			side.transform.Find("Arrow").localRotation = Quaternion.Euler(0f, 0f, -270f);
		}
	}

	private void GeneratePortalSideTop(Position pos, bool reverseArrow)
	{
		GameObject side = GameObject.Instantiate<GameObject>(this.m_transporterTop);
		side.name = "TransporterSideTop_" + pos.x + "_" + pos.y;
		side.transform.parent = this.m_transporterTop.transform.parent;
		side.transform.localScale = this.m_transporterTop.transform.localScale;
		side.transform.localPosition = new Vector3(GameLogic.GetXPos(pos.x), -GameLogic.GetYPos(pos.x, pos.y), 0f);
		this.m_transporterSides.Add(side);
		if (reverseArrow)
		{
			side.transform.Find("Arrow").localRotation = Quaternion.Euler(0f, 0f, 180f);
		}
	}

	private void GeneratePortalSideBottom(Position pos, bool reverseArrow)
	{
		GameObject side = GameObject.Instantiate<GameObject>(this.m_transporterBottom);
		side.name = "TransporterSideBottom_" + pos.x + "_" + pos.y;
		side.transform.parent = this.m_transporterBottom.transform.parent;
		side.transform.localScale = this.m_transporterBottom.transform.localScale;
		side.transform.localPosition = new Vector3(GameLogic.GetXPos(pos.x), -GameLogic.GetYPos(pos.x, pos.y), 0f);
		this.m_transporterSides.Add(side);
		if (reverseArrow)
		{
			side.transform.Find("Arrow").localRotation = Quaternion.Euler(0f, 0f, 180f);
		}
	}

	private void GeneratePortalCorner(Position currPos, Position fromPos, Position toPos, int groupId)
	{
		// Overwrites the cell's transporter reference with a clone of the corner template; the
		// cell must exist. The clone is drawn at depth 1 with Transportation2_ frames.
		this.m_gridBackImage[currPos.x, currPos.y].transporter = GameObject.Instantiate<GameObject>(this.m_TransPorterAni2.gameObject).GetComponent<UISprite>();
		this.m_gridBackImage[currPos.x, currPos.y].transporter.name = "Transporter2_" + currPos.x + "_" + currPos.y;
		this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.parent = this.m_TransPorterAni2.transform.parent;
		this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localScale = this.m_TransPorterAni2.transform.localScale;
		this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localPosition = new Vector3(GameLogic.GetXPos(currPos.x), -GameLogic.GetYPos(currPos.x, currPos.y), 0f);
		this.m_gridBackImage[currPos.x, currPos.y].transporter.depth = 1;
		FramedSprite framedSprite = this.m_gridBackImage[currPos.x, currPos.y].transporter.GetComponent<FramedSprite>();
		framedSprite.prefix = "Transportation2_";
		framedSprite.defaultSprite = "Transportation2_4";
		this.m_transporterFramed.Add(currPos, framedSprite);
		// Each of the eight tests matches one layout of adjacent previous and next cells. Example:
		// this (2,2), previous (2,3), next (3,2) matches here and gives -270° with no flip.
		if (currPos.x + 1 == toPos.x && currPos.y + 1 == fromPos.y)
		{
			this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -270f);
		}
		if (currPos.x + 1 == fromPos.x && currPos.y + 1 == toPos.y)
		{
			this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			// Half of the layouts also flip horizontally. The flip is never reset, and the blocks
			// below change only the angle.
			this.m_gridBackImage[currPos.x, currPos.y].transporter.flip = UIBasicSprite.Flip.Horizontally;
		}
		if (currPos.x - 1 == fromPos.x && currPos.y + 1 == toPos.y)
		{
			this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
		}
		if (currPos.x - 1 == toPos.x && currPos.y + 1 == fromPos.y)
		{
			this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
			this.m_gridBackImage[currPos.x, currPos.y].transporter.flip = UIBasicSprite.Flip.Horizontally;
		}
		if (currPos.x - 1 == toPos.x && currPos.y - 1 == fromPos.y)
		{
			this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
		}
		if (currPos.x - 1 == fromPos.x && currPos.y - 1 == toPos.y)
		{
			this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -180f);
			this.m_gridBackImage[currPos.x, currPos.y].transporter.flip = UIBasicSprite.Flip.Horizontally;
		}
		if (currPos.x + 1 == fromPos.x && currPos.y - 1 == toPos.y)
		{
			this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -180f);
		}
		if (currPos.x + 1 == toPos.x && currPos.y - 1 == fromPos.y)
		{
			this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -270f);
			this.m_gridBackImage[currPos.x, currPos.y].transporter.flip = UIBasicSprite.Flip.Horizontally;
		}
		// A previous cell off both axes means this cell is entered by a jump. The piece is
		// switched to the straight frames and renamed, then points at the next cell: 0° for x+1,
		// -180° for x-1, -90° for y+1, -270° for y-1.
		if (currPos.x != fromPos.x && currPos.y != fromPos.y)
		{
			framedSprite.transform.name = "Transporter1_" + currPos.x + "_" + currPos.y;
			framedSprite.prefix = "Transportation1_";
			framedSprite.defaultSprite = "Transportation1_4";
			if (toPos.x == currPos.x - 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -180f);
			}
			else if (toPos.x == currPos.x + 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			}
			else if (toPos.y == currPos.y + 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
			}
			else if (toPos.y == currPos.y - 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -270f);
			}
		}
		else if (currPos.x != toPos.x && currPos.y != toPos.y)
		{
			framedSprite.transform.name = "Transporter1_" + currPos.x + "_" + currPos.y;
			framedSprite.prefix = "Transportation1_";
			framedSprite.defaultSprite = "Transportation1_4";
			if (currPos.x == fromPos.x + 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			}
			else if (currPos.x == fromPos.x - 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -180f);
			}
			else if (currPos.y == fromPos.y + 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
			}
			else if (currPos.y == fromPos.y - 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -270f);
			}
		}
	}

	private void GeneratePortalLine(Position currPos, Position fromPos, Position toPos, int groupId)
	{
		// Clones the straight template. Its FramedSprite keeps the template's frame settings and
		// is added to m_transporterFramed, so this cell must not already be there.
		this.m_gridBackImage[currPos.x, currPos.y].transporter = GameObject.Instantiate<GameObject>(this.m_TransPorterAni1.gameObject).GetComponent<UISprite>();
		this.m_gridBackImage[currPos.x, currPos.y].transporter.name = "Transporter1_" + currPos.x + "_" + currPos.y;
		this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.parent = this.m_TransPorterAni1.transform.parent;
		this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localScale = this.m_TransPorterAni1.transform.localScale;
		this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localPosition = new Vector3(GameLogic.GetXPos(currPos.x), -GameLogic.GetYPos(currPos.x, currPos.y), 0f);
		this.m_gridBackImage[currPos.x, currPos.y].transporter.depth = 1;
		FramedSprite framedSprite = this.m_gridBackImage[currPos.x, currPos.y].transporter.GetComponent<FramedSprite>();
		this.m_transporterFramed.Add(currPos, framedSprite);
		// The angle follows the travel direction: 0° for +x, -180° for -x, -90° for +y, -270° for
		// -y. An adjacent next cell decides first; the branches after that handle a next cell
		// reached by a jump.
		if (currPos.x == toPos.x - 1)
		{
			this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
		}
		else if (currPos.x == toPos.x + 1)
		{
			this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -180f);
		}
		else if (currPos.y == toPos.y + 1)
		{
			this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -270f);
		}
		else if (currPos.y == toPos.y - 1)
		{
			this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
		}
		else if (currPos.x != fromPos.x && currPos.y != fromPos.y)
		{
			if (toPos.x == currPos.x + 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			}
			else if (toPos.x == currPos.x - 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -180f);
			}
			else if (toPos.y == currPos.y + 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
			}
			else if (toPos.y == currPos.y - 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -270f);
			}
		}
		else if (currPos.x != toPos.x && currPos.y != toPos.y)
		{
			if (currPos.x == fromPos.x + 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			}
			else if (currPos.x == fromPos.x - 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -180f);
			}
			else if (currPos.y == fromPos.y + 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
			}
			else if (currPos.y == fromPos.y - 1)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -270f);
			}
		}
		else if (currPos.x == fromPos.x && currPos.y != fromPos.y)
		{
			if (currPos.y > fromPos.y)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
			}
			else
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -270f);
			}
		}
		else if (currPos.x != fromPos.x && currPos.y == fromPos.y)
		{
			if (currPos.x > fromPos.x)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			}
			else
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -180f);
			}
		}
		else if (currPos.x == toPos.x && currPos.y != toPos.y)
		{
			if (toPos.y > currPos.y)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
			}
			else
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -270f);
			}
		}
		else if (currPos.x != toPos.x && currPos.y == toPos.y)
		{
			if (currPos.x > toPos.x)
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			}
			else
			{
				this.m_gridBackImage[currPos.x, currPos.y].transporter.transform.localEulerAngles = new Vector3(0f, 0f, -180f);
			}
		}
	}

	public void ClearPortalObject(Position p)
	{
		// Destroys the portal start, portal end and transporter objects of one cell and nulls the
		// references, so later checks see the cell as empty. Unity performs the destruction at the
		// end of the frame. p must lie within the array bounds. Entries in m_transporterFramed and
		// the edge pieces are left alone; Clear removes those.
		if (this.m_gridBackImage[p.x, p.y] != null)
		{
			if (this.m_gridBackImage[p.x, p.y].portalFrom != null)
			{
				UnityEngine.Object.DestroyObject(this.m_gridBackImage[p.x, p.y].portalFrom);
				this.m_gridBackImage[p.x, p.y].portalFrom = null;
			}
			if (this.m_gridBackImage[p.x, p.y].portalTo != null)
			{
				UnityEngine.Object.DestroyObject(this.m_gridBackImage[p.x, p.y].portalTo);
				this.m_gridBackImage[p.x, p.y].portalTo = null;
			}
			if (this.m_gridBackImage[p.x, p.y].transporter != null)
			{
				UnityEngine.Object.DestroyObject(this.m_gridBackImage[p.x, p.y].transporter.gameObject);
				this.m_gridBackImage[p.x, p.y].transporter = null;
			}
		}
	}
}
