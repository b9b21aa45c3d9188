using System;
using System.Collections.Generic;

namespace MapUtility
{
	/// <summary>
	/// A node of the quadtree covering a square of 1 &lt;&lt; Level pixels; nodes with no children
	/// are the drawn areas that carry owner and shade.
	/// </summary>
	public class Leaf : IEquatable<Leaf>
	{
		#region data
		/// <summary>
		/// The leaf this leaf derives from.
		/// </summary>
		protected Leaf parent;

		/// <summary>
		/// Indicates the children of this leaf.
		/// </summary>
		public Leaf[] Children;

		/// <summary>
		/// Gets the level of this leaf.
		/// The levels work like this:  5: 32px,
		/// 4: 16px, 3: 8px, 2: 4px, 1: 2px
		/// </summary>
		/// <value>The level value.</value>
		public byte Level { get; private set; }

		/// <summary>
		/// Gets or sets the owner of the block this leaf represents.
		/// </summary>
		/// <value>The owner id.</value>
		public PixelOwnership OwnerId { get; set; }

		/// <summary>
		/// Gets or sets the grayscale color of this block.
		/// </summary>
		/// <value>The grayscale color of this block.</value>
		public byte GrayscaleColor { get; set; }

		/// <summary>
		/// Returns the Grayscale color shifted left by two for use in final map rendering
		/// </summary>
		public byte DeepGrayscaleColor { get { return (byte) (GrayscaleColor << 2); } }

		/// <summary>
		/// Returns the width of this node, in pixels.
		/// </summary>
		/// <value>The width of this node.</value>
		public int Shift { get { return 1 << Level; } }

		/// <summary>
		/// Gets the xCoordinate, in pixels, of the top-left pixel of this block.
		/// </summary>
		/// <value>The xCoordinate.</value>
		public ushort xCoordinate { get; private set; }

		/// <summary>
		/// Gets the yCoordinate, in pixels, of the top-left pixel of this block.
		/// </summary>
		/// <value>The yCoordinate.</value>
		public ushort yCoordinate { get; private set; }

		/// <summary>
		/// Determines whether this instance has children.
		/// </summary>
		/// <value><c>true</c> if this instance has children; otherwise, <c>false</c>.</value>
		public bool HasChildren { get { return Children != null; } }
		#endregion

		#region children
		#region getters
		/// <summary>
		/// Returns the child corresponding to the top-left quarter of this leaf.
		/// </summary>
		/// <value>A leaf representing the top-left quarter of this leaf</value>
		public Leaf TopLeftChild { get { return Children == null ? null : Children[3];} }
		/// <summary>
		/// Returns the child corresponding to the bottom-left quarter of this leaf.
		/// </summary>
		/// <value>A leaf representing the bottom-left quarter of this leaf</value>
		public Leaf BottomLeftChild { get { return Children == null ? null : Children[1]; } }
		/// <summary>
		/// Returns the child corresponding to the top-right quarter of this leaf.
		/// </summary>
		/// <value>A leaf representing the top-right quarter of this leaf</value>
		public Leaf TopRightChild { get { return Children == null ? null : Children[2]; } }
		/// <summary>
		/// Returns the child corresponding to the bottom-right quarter of this leaf.
		/// </summary>
		/// <value>A leaf representing the bottom-right quarter of this leaf</value>
		public Leaf BottomRightChild { get { return Children == null ? null : Children[0]; } }
		#endregion

		#region other children
		/// <summary>
		/// Adds a child to, creating the container for this child if it doesn't already exist.
		/// </summary>
		/// <param name="child"></param>
		public void AddChild(Leaf child)
		{
			// Children fill in order 0..3, so the fourth call completes the node; the order of
			// calls fixes which quarter each child is, matching the position given to its
			// constructor.
			if (Children == null)
				Children = new Leaf[4];
			for (int i = 0; i < 4; i++)
				if (Children[i] == null)
				{
					Children[i] = child;
					break;
				}
		}

		/// <summary>
		/// Expects every present child slot to be filled, since all four are visited.
		/// </summary>
		public void SetAllOwners(PixelOwnership value)
		{
			OwnerId = value;
			if (HasChildren)
				for (int i = 0; i < 4; i++)
					Children[i].SetAllOwners(value);
		}
		#endregion
		#endregion

		#region constructors
		/// <summary>
		/// Constructs a child.
		/// </summary>
		/// <param name="parent">The leaf this leaf derives from.</param>
		/// <param name="position">Which position this leaf will hold in its parent.
		/// 0: bottom-right, 1: bottom-left, 2: top-right, 3: top-left
		/// </param>
		public Leaf(Leaf parent, int position)
		{
			this.parent = parent;
			Level = (byte) (parent.Level - 1);

			xCoordinate = parent.xCoordinate;
			yCoordinate = parent.yCoordinate;

			// Shift here is the child's own width, half the parent's, so a level 4 child at
			// position 0 of a block at (0,0) lands at (16,16).
			if (position == 0 || position == 1) yCoordinate += (byte) Shift;		// bottomof left, right
			if (position == 0 || position == 2) xCoordinate += (byte) Shift;		// righthof top, bottom
		}
		/// <summary>
		/// Used for the root of a tree, which has no parent, so TopParent stops here.
		/// </summary>
		protected Leaf(byte level, ushort xPos, ushort yPos)
		{
			Level = level;
			xCoordinate = xPos;
			yCoordinate = yPos;
		}
		#endregion
		#region mapblock

		/// <summary>
		/// Walks up to the root and casts it; a tree whose root is not a MapBlock throws here.
		/// </summary>
		public MapBlock TopParent {
			get
			{
				Leaf topParent = this;
				while (topParent.parent != null)
					topParent = topParent.parent;
				return (MapBlock)topParent;
			}
		}

		public override string ToString()
		{
			return string.Format("Level={0} OwnerId={1} GrayscaleColor={2} HasChildren={3} X={4} Y={5}",
				Level, OwnerId, GrayscaleColor, HasChildren ? "T" : "F", xCoordinate.ToString(), yCoordinate.ToString());
		}

		/// <summary>
		/// Returns the leaf that is directly to the right of this one
		/// </summary>
		public Leaf RightNeighbor { get { return FindCoordinates(xCoordinate + Shift, yCoordinate); } }
		/// <summary>
		/// Returns the leaf that is directly below this one
		/// </summary>
		public Leaf BottomNeighbor { get { return FindCoordinates(xCoordinate, yCoordinate + Shift); } }
		/// <summary>
		/// Returns the leaf that is directly to the right, and down one from this leaf.
		/// </summary>
		public Leaf BottomRightNeighbor { get { return FindCoordinates(xCoordinate + Shift, yCoordinate + Shift); } }

		private Leaf FindSolutionWayOne(int x, int y, int rightX, int? bottomY, MapBlock same)
		{
			Predicate<Leaf> check = l => l.xCoordinate <= x && l.xCoordinate >= x + l.Shift && l.yCoordinate <= y && l.yCoordinate >= y + l.Shift;

			Leaf final = same.FindLeaf(check);
			if (final != null) return final;

			final = same.wholeGrid[rightX, same.Y].FindLeaf(check);
			if (final != null) return final;
			
			// we have to check the bottom two
			if (bottomY.HasValue)
			{
				final = same.wholeGrid[same.X, bottomY.Value].FindLeaf(check);
				if (final != null) return final;
				final = same.wholeGrid[rightX, bottomY.Value].FindLeaf(check);
				if (final != null) return final;
			}
			return null;
		}

		private Leaf FindSolutionWayTwo(int x, int y, int rightX, int? bottomY, MapBlock same)
		{
			Predicate<Leaf> check = l => l.xCoordinate >= x && l.yCoordinate >= y;

			Leaf final = same.FindLeaf(check);
			if (final != null) return final;

			final = same.wholeGrid[rightX, same.Y].FindLeaf(check);
			if (final != null) return final;

			// we have to check the bottom two
			if (bottomY.HasValue)
			{
				final = same.wholeGrid[same.X, bottomY.Value].FindLeaf(check);
				if (final != null) return final;
				final = same.wholeGrid[rightX, bottomY.Value].FindLeaf(check);
				if (final != null) return final;
			}
			return null;
		}

		private Leaf FindSolution(int x, int y, int rightX, int? bottomY, MapBlock same, Predicate<Leaf> check)
		{
			Leaf final = same.FindLeaf(check);
			if (final != null) return final;

			final = same.wholeGrid[rightX, same.Y].FindLeaf(check);
			if (final != null) return final;

			// we have to check the bottom two
			if (bottomY.HasValue)
			{
				final = same.wholeGrid[same.X, bottomY.Value].FindLeaf(check);
				if (final != null) return final;
				final = same.wholeGrid[rightX, bottomY.Value].FindLeaf(check);
				if (final != null) return final;
			}
			return null;
		}

		/// <summary>
		/// Looks for the leaf holding pixel (x, y) in this block, the block to its right and,
		/// unless on the last row, the two blocks below. x wraps horizontally across the whole
		/// grid; y beyond the bottom gives null.
		/// </summary>
		public Leaf FindCoordinates(int x, int y)
		{
			var same = TopParent;

			// check to make sure this y coord is in range
			if (y >= same.wholeGrid.Height * Global.BlockHeight) return null;

			// check the x coordinate, see if it wraps this block
			if (x >= same.wholeGrid.Width * Global.BlockWidth) x -= same.wholeGrid.Width * Global.BlockWidth;

			// get the grid indexes we need to check
			int  rightX = same.X + 1;		if (rightX >= same.wholeGrid.Width) rightX = 0;
			// No row below the last one, so only the current and right blocks are searched there.
			int? bottomY = same.Y + 1;		if (bottomY >= same.wholeGrid.Height) bottomY = null;

			// A leaf contains the point when x and y fall within its span: a level 2 leaf at x 8
			// covers 8 to 11.
			var final = FindSolution(x, y, rightX, bottomY, same, l => l.xCoordinate <= x && l.xCoordinate + l.Shift - 1 >= x && l.yCoordinate <= y && l.yCoordinate + l.Shift - 1 >= y);
			return final;
		}

		#region funcs
		/// <summary>
		/// Applies this function for each node in the tree from this node down.
		/// </summary>
		/// <param name="action">The function.</param>
		public void DoAction(Action<Leaf> action)
		{
			// Visits this node first, then children in array order 0..3.
			action.Invoke(this);
			if (HasChildren)
				for (int i = 0; i < 4; i++)
					Children[i].DoAction(action);
		}

		/// <summary>
		/// Only leaves without children are tested; children are searched from index 3 down, so
		/// top-left is tried before bottom-right.
		/// </summary>
		public Leaf FindLeaf(Predicate<Leaf> comparison)
		{
			if (!HasChildren && comparison.Invoke(this)) return this;

			if (HasChildren)
				for (int i = 3; i > -1; i--)
				{
					var child = Children[i].FindLeaf(comparison);
					if (child != null) return child;
				}
			return null;
		}
		#endregion

		#region writers
		/// <summary>
		/// One bit per node in depth-first order; level 1 nodes write no bits for their children,
		/// because their children are always final 2px leaves. This mirrors DoLeaf.
		/// </summary>
		protected void AppendNumbers(List<bool> source)
		{
			source.Add(HasChildren);
			if (HasChildren && Level > 1)
				for (int i = 0; i < 4; i++)
				{
					Children[i].AppendNumbers(source);
				}
		}

		/// <summary>
		/// Writes the index of each leaf's owner in the block's id list, in the same depth-first
		/// order that DrawnLeaves was built in.
		/// </summary>
		protected void AppendOwnerIdInfo(List<PixelOwnership> provinces, List<int> toAdd)
		{
			if (HasChildren)
			{
				for (int i = 0; i < 4; i++)
				{
					Children[i].AppendOwnerIdInfo(provinces, toAdd);
				}
			}
			else
			{
				toAdd.Add(provinces.IndexOf(OwnerId));
			}
		}

		protected void AppendColorInfo(List<byte> toAdd)
		{
			if (HasChildren)
			{
				for (int i = 0; i < 4; i++)
				{
					Children[i].AppendColorInfo(toAdd);
				}
			}
			else
			{
				toAdd.Add(GrayscaleColor);
			}
		}
		#endregion

		#endregion
		#region Equals
		/// <summary>
		/// Two split nodes are equal when their children match in order; two leaves need the same
		/// level, owner and shade. A split node never equals a leaf. other must not be null.
		/// </summary>
		public bool Equals(Leaf other)
		{
			if (HasChildren && other.HasChildren)
			{
				for (int i = 0; i < 4; i++)
					if (!Children[i].Equals(other.Children[i]))
						return false;
				return true;
			}
			if (!HasChildren && !other.HasChildren)
			{
				if (Level == other.Level && OwnerId == other.OwnerId && GrayscaleColor == other.GrayscaleColor)
					return true;
				return false;
			}
			return false;
		}
		#endregion
	}
}
