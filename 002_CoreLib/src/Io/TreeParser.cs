/*
 * Reads a brace-nested text format into a tree and writes it back. A Branch holds child branches,
 * twigs (a key with a braced list of bare tokens) and leaves (key = value); TreeParser is the root
 * branch of one file. ParseAll walks the text character by character as a small state machine,
 * sharing text, position and branch stack through thread-static fields with the static helpers, so
 * these only work while it runs. Save rebuilds the text through each part's GetSaveString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CoreLib.Io
{
	public abstract class TreePart
	{
		public readonly string Key;
		/// <summary>
		/// Nesting level used for tab indentation: -1 for a file root, 0 for its direct children.
		/// </summary>
		public readonly int Depth;
		public abstract void GetSaveString(ref StringBuilder source);

		public TreePart(string Key, int Depth)
		{
			this.Key = Key;
			this.Depth = Depth;
		}

		public override string ToString()
		{
			return Key;
		}
	}

	public class Branch : TreePart
	{
		public List<Branch> Branches = new List<Branch>();
		public List<Twig> Twigs = new List<Twig>();
		public List<Leaf> Leaves = new List<Leaf>();

		public Branch(string Key, int Depth)
			: base(Key, Depth)
		{
		}

		public string GetLeafValue(string key)
		{
			foreach (Leaf leaf in Leaves)
			{
				if (String.Equals(leaf.Key, key, StringComparison.OrdinalIgnoreCase))
				{
					return leaf.Value;
				}
			}

			// A missing key gives the text "? " plus the key, e.g. "? width", never null.
			return "? " + key;
		}

		public string[] GetLeafValues(string key)
		{
			var erg = Leaves.Where(leaf => string.Equals(leaf.Key, key, StringComparison.OrdinalIgnoreCase)).Select(leaf => leaf.Value);
			return erg.ToArray();
		}

		public Branch GetBranch(string key)
		{
			foreach (Branch branch in Branches)
			{
				if (String.Equals(branch.Key, key, StringComparison.OrdinalIgnoreCase))
				{
					return branch;
				}
			}

			// A missing key gives a new empty branch not linked into the tree, so chained lookups
			// don't throw but edits to it are not kept.
			return new Branch("", 0);
		}

		public Branch[] GetBranches(string key)
		{
			IEnumerable<Branch> erg = Branches.Where(branch => string.Equals(branch.Key, key, StringComparison.OrdinalIgnoreCase));
			return erg.ToArray();
		}

		public bool ContainsBranch(string key)
		{
			foreach (Branch branch in Branches)
			{
				if (String.Equals(branch.Key, key, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		public bool ContainsLeaf(string key)
		{
			foreach (Leaf leaf in Leaves)
			{
				if (String.Equals(leaf.Key, key, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		public bool TryGetLeaf(string key, out Leaf result)
		{
			foreach (Leaf leaf in Leaves)
			{
				if (String.Equals(leaf.Key, key, StringComparison.OrdinalIgnoreCase))
				{
					result = leaf;
					return true;
				}
			}

			result = null;
			return false;
		}

		/// <summary>
		/// Unlike the other lookups this compares with the current culture; it returns the twig's
		/// own list, so changes to it change the tree, or a new empty list if none matches.
		/// </summary>
		public List<string> GetTwigValues(string key)
		{
			foreach (Twig twig in Twigs)
			{
				if (String.Equals(twig.Key, key, StringComparison.CurrentCultureIgnoreCase))
				{
					return twig.values;
				}
			}

			return new List<string>();
		}

		/// <summary>
		/// Writes twigs, then branches, then leaves, so entries of different kinds are regrouped on
		/// save though each kind keeps its order.
		/// </summary>
		public override void GetSaveString(ref StringBuilder source)
		{
			int i = 0;
			for (; i < Depth; i++)
			{
				source.Append("\t");
			}

			// The file's root (depth -1) is no block of its own; only its content is written.
			if (Depth >= 0)
			{
				source.Append(Key);
				source.Append(" = { \r\n");
			}

			foreach (Twig twig in Twigs)
			{
				twig.GetSaveString(ref source);
			}

			foreach (Branch part in Branches)
				part.GetSaveString(ref source);

			foreach (Leaf part in Leaves)
				part.GetSaveString(ref source);

			i = 0;
			for (; i < Depth; i++)
			{
				source.Append("\t");
			}
			if (Depth >= 0)
				source.Append("}\r\n");
		}
	}

	public class TreeParser : Branch
	{
		private enum ParseMode : byte
		{
			Normal,
			Quote,
			Comment,
			TwigParse
		}

		public readonly string Path;
		public readonly string Name;
		static char[] ValidInput = new char[] { '_', '-', '.' };
		/// <summary>
		/// Per-thread parse state, set by ParseAll and cleared when it ends.
		/// </summary>
		[ThreadStatic]
		static string data;
		[ThreadStatic]
		static int parseLocation;
		[ThreadStatic]
		static Stack<Branch> stack;

		public TreeParser()
			: base("", 0)
		{
		}

		public TreeParser(string Path)
			: base("root", -1)
		{
			this.Path = Path;
			// Name is the file name up to its first dot; "a\b.cfg.bak" and "a/b.cfg.bak" give "b".
			Name = Path.Split('\\', '/')[Path.Split('\\', '/').Length - 1];
			Name = Name.Split('.')[0];
			string data = File.ReadAllText(Path);
			ParseAll(ref data);
		}

		public void Save()
		{
			StringBuilder sb = new StringBuilder();
			GetSaveString(ref sb);
			File.WriteAllText(Path, sb.ToString());
		}

		/// <summary>
		/// Left and Right hold the key and value being read; lookForLeft stays true until '=' is
		/// seen, and hpeSpotted marks a '{' after '=' whose content still has to decide between
		/// branch and twig.
		/// </summary>
		private void ParseAll(ref string Data)
		{
			parseLocation = 0;
			data = Data;
			stack = new Stack<Branch>();
			string Left = "";
			string Right = "";
			bool lookForLeft = true;
			bool hpeSpotted = false;
			char cur;
			Twig twig = new Twig("", 0);
			StringBuilder sb = new StringBuilder();

			ParseMode mode = ParseMode.Normal;
			// The root sits at the stack bottom, so stack.Count - 1 gives each new part's depth: 0
			// for top-level entries.
			stack.Push(this);

			while (parseLocation < data.Length)
			{
				cur = data[parseLocation++];
				switch (mode)
				{
					// A quoted value runs to the next '"' with no escapes, so spaces, '#' and
					// braces inside it are kept.
					case ParseMode.Quote:
						if (cur == '"')
						{
							Right = sb.ToString();
							mode = ParseMode.Normal;
							AddLeaf(ref Left, ref Right);
							hpeSpotted = false;
							lookForLeft = true;
							sb.Clear();
						}
						else
							sb.Append(cur);
						break;

					case ParseMode.Comment:
						if (cur == '\n')
							mode = ParseMode.Normal;
						break;

					// Whitespace ends a token and '}' ends the list: "sizes = { 1 2 3 }" gives the
					// values 1, 2 and 3.
					case ParseMode.TwigParse:
						if (cur == '}' || Char.IsWhiteSpace(cur))
						{
							if (cur == '}')
								mode = ParseMode.Normal;
							if (sb.Length != 0)
							{
								twig.values.Add(sb.ToString());
								sb.Clear();
							}
						}
						else
							sb.Append(cur);
						break;

					default:
						switch (cur)
						{
							case '#':
								mode = ParseMode.Comment;
								break;

							case '{':
								// Only whitespace before '}' means an empty list: "k = { }"
								// becomes a twig with no values, and its '}' is consumed so no
								// branch is popped.
								if (ClosesEmpty())
								{
									twig = new Twig(Left, stack.Count - 1);
									stack.Peek().Twigs.Add(twig);
									Left = "";
									Right = "";
									lookForLeft = true;
									hpeSpotted = false;
									continue;
								}
								else
								{
									hpeSpotted = true;
								}
								break;

							case '}':
								stack.Pop();
								lookForLeft = true;
								hpeSpotted = false;
								break;

							case '=':
								lookForLeft = false;
								continue;

							case '"':
								mode = ParseMode.Quote;
								continue;

							default:
								// Characters other than letters, digits, '_', '-' and '.' are
								// passed over here.
								if (!(Char.IsLetterOrDigit(cur) || ValidInput.Contains(cur)))
									break;

								if (!lookForLeft && !hpeSpotted && Right.Length != 0)
								{
									parseLocation--;
									AddLeaf(ref Left, ref Right);
									hpeSpotted = false;
									lookForLeft = true;
								}
								// After "= {", the first token decides the kind: if '=' follows
								// it, the block is a branch ("k = { a = 1 }"), otherwise a twig
								// list; the position is then rewound so that token is read again.
								if (!lookForLeft && hpeSpotted)
								{
									int current = --parseLocation;
									Right = NextPart();
									if (HasEqual())
									{
										parseLocation = current;
										Branch branch = new Branch(Left.ToString(), stack.Count - 1);
										stack.Peek().Branches.Add(branch);
										stack.Push(branch);
										Left = "";
										Right = "";
									}
									else
									{
										parseLocation = current;
										twig = new Twig(Left, stack.Count - 1);
										stack.Peek().Twigs.Add(twig);
										Left = "";
										Right = "";
										parseLocation--;
										mode = ParseMode.TwigParse;
										lookForLeft = true;
										hpeSpotted = false;
										continue;
									}
									lookForLeft = true;
									hpeSpotted = false;
								}

								// Steps back so NextPart starts at the token's first character.
								parseLocation--;
								if (lookForLeft)
								{
									Left = NextPart();
								}
								else
								{
									Right = NextPart();
								}
								break;
						}
						if (Left.Length != 0 && Right.Length != 0)
						{
							// Steps back one so the character that ended the value, such as '}',
							// is handled again by the main loop: in "a = 1}" the branch still
							// closes.
							parseLocation--;
							AddLeaf(ref Left, ref Right);
							hpeSpotted = false;
							lookForLeft = true;
						}
						break;
				}
			}

			data = null;
			stack = null;
		}

		/// <summary>
		/// Skips leading whitespace, then gathers letters, digits, '_', '-' and '.'; it stops after
		/// whitespace following the token or after a '}', and stops before an '=' so the caller
		/// still sees it. Other characters are passed over without ending the token.
		/// </summary>
		private static string NextPart()
		{
			StringBuilder erg = new StringBuilder(20);
			char cur;
			int length = data.Length;

			while (parseLocation < length)
			{
				cur = data[parseLocation++];
				if (Char.IsLetterOrDigit(cur) || ValidInput.Contains(cur))
				{
					erg.Append(cur);
				}
				else if (Char.IsWhiteSpace(cur) && erg.Length == 0)
				{
					continue;
				}
				else if (Char.IsWhiteSpace(cur) && erg.Length != 0)
				{
					break;
				}

				if (cur == '}')
					break;

				if (cur == '=')
				{
					parseLocation--;
					break;
				}
			}
			return erg.ToString();
		}

		/// <summary>
		/// Scans forward: true at the next '=', false at the next letter, digit or '_' (left
		/// unread), false at the end of the text.
		/// </summary>
		private static bool HasEqual()
		{
			while (parseLocation < data.Length)
			{
				char cur = data[parseLocation++];
				if (cur == '=')
					return true;
				if (Char.IsLetterOrDigit(cur) || cur == '_')
				{
					parseLocation--;
					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// Adds the leaf to the innermost open branch and clears both strings through ref, readying
		/// the next pair.
		/// </summary>
		private static void AddLeaf(ref string Left, ref string Right)
		{
			Leaf leaf = new Leaf(Left, Right, stack.Count - 1);
			stack.Peek().Leaves.Add(leaf);
			Left = "";
			Right = "";
		}

		/// <summary>
		/// Skips whitespace; consumes a '}' and returns true, otherwise steps back onto the other
		/// character and returns false.
		/// </summary>
		public static bool ClosesEmpty()
		{
			while (parseLocation < data.Length)
			{
				char cur = data[parseLocation++];
				if (cur == '}')
					return true;
				if (Char.IsWhiteSpace(cur) && cur != '"')
					continue;
				parseLocation--;
				return false;
			}

			return false;
		}
	}

	public class Leaf : TreePart
	{
		public string Value;

		public Leaf(string key, string value, int depth)
			: base(key, depth)
		{
			Value = value;
		}

		public override void GetSaveString(ref StringBuilder parts)
		{
			for (int i = 0; i < Depth; i++)
			{
				parts.Append("\t");
			}
			parts.Append(Key);
			parts.Append(" = ");
			// A value that is no plain token (empty, or with spaces or other signs) is quoted, so it
			// reads back the same.
			if (Value.Length != 0 && Value.All(ch => Char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' || ch == '.'))
				parts.Append(Value);
			else
				parts.Append("\"" + Value + "\"");
			parts.Append("\r\n");
		}
	}

	public class Twig : TreePart
	{
		public List<string> values = new List<string>();

		public Twig(string Key, int Depth)
			: base(Key, Depth)
		{
		}

		/// <summary>
		/// Values are written bare, each followed by a space, inside one braced line.
		/// </summary>
		public override void GetSaveString(ref StringBuilder source)
		{
			for (int i = 0; i < Depth; i++)
			{
				source.Append("\t");
			}

			source.Append(Key);
			source.Append(" = { ");
			foreach (string value in values)
			{
				source.Append(value + " ");
			}
			source.Append("}\r\n");
		}
	}
}
