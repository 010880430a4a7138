/*
 * Expands inline tags such as <upper>text</upper> or <number key:gold> inside a string.
 * TextFormatter holds registered ITextSymbol prototypes keyed by identifier. Format copies the
 * input into a pooled StringBuilder, and ProcessNode rewrites it in place, cloning a symbol for
 * each recognised tag so per-tag Properties never touch the prototype. A self-enclosing symbol is
 * replaced at once by Process(null). A paired symbol has its inner text formatted recursively
 * first, then passed to Process, and the whole tag span is replaced by the result; tags with
 * unknown identifiers stay as literal text.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace Quavarel
{
	/// <summary>
	/// Paired tag that keeps its enclosed text only when the tag's property names, tested against
	/// macros, combine to true.
	/// </summary>
	public class ConditionalSymbol : ITextSymbol, ICloneable
	{
		/// <summary>
		/// Chosen by the op property; folds the macro tests together left to right, starting from
		/// the first test's result.
		/// </summary>
		public enum Operator
		{
			AND,
			OR,
			XOR
		}

		/// <summary>
		/// Names counted as defined: a property named after one tests true, and '!name' tests true
		/// when the name is absent.
		/// </summary>
		public HashSet<string> macros = new HashSet<string>();

		// 'op' is an explicitly reserved keyword used for selecting the Operator type
		public HashSet<string> ignoredMacros = new HashSet<string> { "op" };

		#region ITextSymbol implementation

		public CultureInfo Culture { get; set; }

		public bool IsSelfEnclosing
		{
			get
			{
				return false;
			}
		}

		public string Identifier
		{
			get
			{
				return "if";
			}
		}

		public Dictionary<string, string> Properties { get; set; }

		#endregion

		/// <summary>
		/// The clone shares macros, ignoredMacros and Properties by reference, so the sets are
		/// common to the prototype and all its clones.
		/// </summary>
		public object Clone()
		{
			var symbol = new ConditionalSymbol
			{
				macros = macros,
				ignoredMacros = ignoredMacros,
				Properties = Properties,
				Culture = Culture
			};
			return symbol;
		}

		public string Process(string input)
		{
			bool valid = true;
			bool hasExpression = false;

			if (Properties != null && macros != null)
			{
				Operator op = Operator.AND;

				string opString = null;
				// Enum.Parse here is case-sensitive, so op:or fails and AND is kept, as it is for
				// any unknown name.
				if (Properties.TryGetValue("op", out opString))
				{
					try
					{
						op = (Operator)Enum.Parse(typeof(Operator), opString);
					}
					catch
					{
						op = Operator.AND;
					}
				}

				foreach (string macro in Properties.Keys)
				{
					if (!ignoredMacros.Contains(macro))
					{
						// Every '!' is stripped before the lookup, but only a leading one negates
						// the result.
						bool expression = macros.Contains(macro.Replace("!", string.Empty));
						if (macro.Length > 0 && macro[0] == '!')
							expression = !expression;

						// The first test seeds valid, and later tests fold in with op. Example:
						// with macros {ios, pro}, the tag <if ios !pro> gives true AND false =
						// false, so the text is dropped.
						if (hasExpression)
						{
							switch (op)
							{
								case Operator.AND:
									valid &= expression;
									break;
								case Operator.OR:
									valid |= expression;
									break;
								case Operator.XOR:
									valid ^= expression;
									break;
							}
						}
						else
						{
							valid = expression;
							hasExpression = true;
						}
					}
				}
			}

			// If no macro was tested, or Properties is null, the enclosed text is removed even
			// though valid starts true.
			return (valid && hasExpression) ? input : string.Empty;
		}
	}

	/// <summary>
	/// Paired tag &lt;lower&gt;; Process lowercases the already-formatted inner text with
	/// ToLower(), which uses the current thread culture. Culture is copied on Clone but is not read
	/// by Process.
	/// </summary>
	public class LowercaseSymbol : ITextSymbol, ICloneable
	{
		#region ITextSymbol implementation

		public CultureInfo Culture { get; set; }

		public bool IsSelfEnclosing
		{
			get
			{
				return false;
			}
		}

		public string Identifier
		{
			get
			{
				return "lower";
			}
		}

		public Dictionary<string, string> Properties { get; set; }

		#endregion

		public object Clone()
		{
			var symbol = new LowercaseSymbol
			{
				Culture = Culture
			};
			return symbol;
		}

		public string Process(string input)
		{
			return input.ToLower();
		}
	}

	/// <summary>
	/// Self-enclosing tag that prints a value looked up by its key property in numbers, or parsed
	/// from its default property.
	/// </summary>
	public class NumberSymbol : ITextSymbol, ICloneable
	{
		/// <summary>
		/// Shared by reference with every clone and read at Process time, so updates show up in the
		/// next Format call.
		/// </summary>
		public Dictionary<string, double> numbers;

		#region ITextSymbol implementation

		public CultureInfo Culture { get; set; }

		public bool IsSelfEnclosing
		{
			get
			{
				return true;
			}
		}

		public string Identifier
		{
			get
			{
				return "number";
			}
		}

		public Dictionary<string, string> Properties { get; set; }

		#endregion

		public object Clone()
		{
			var symbol = new NumberSymbol
			{
				numbers = numbers,
				Culture = Culture
			};
			return symbol;
		}

		/// <summary>
		/// Returns '?' when key is missing, or when key is not in numbers and default is absent or
		/// cannot be parsed.
		/// </summary>
		public string Process(string input)
		{
			string output = "?";

			string key = string.Empty;
			double value = 0d;
			string numberFormat = "N";
			bool useLocalization = true;

			// for precision control, use something like '.2'
			if (Properties != null && Properties.TryGetValue("key", out key))
			{
				string defaultValueString;
				// A value in numbers wins over default.
				if ((numbers != null && numbers.TryGetValue(key, out value)) || (Properties.TryGetValue("default", out defaultValueString) && double.TryParse(defaultValueString, out value)))
				{
					// by default, numbers are output with localized formatting
					if (Properties.ContainsKey("noformat"))
						useLocalization = false;

					// if "prec" is set, use that as the format specifier
					string precValue;
					// noformat switches from N (group separators, Culture) to F (no grouping,
					// invariant culture). prec:2 gives N2 or F2; without prec, zero decimals are
					// used.
					if (Properties.TryGetValue("prec", out precValue))
						numberFormat = (useLocalization ? "N" : "F") + precValue;
					else
						numberFormat = useLocalization ? "N0" : "F0";

					// do math things
					string scaleString;
					double scale;
					// The steps run in a fixed order: scale, translate, mod, abs, floor, ceil.
					// Example: 7.5 with scale:2 translate:1 mod:10 becomes 15, then 16, then 6,
					// printed as 6.
					if (Properties.TryGetValue("scale", out scaleString) && double.TryParse(scaleString, out scale))
						value *= scale;
					string translateString;
					double translate;
					if (Properties.TryGetValue("translate", out translateString) && double.TryParse(translateString, out translate))
						value += translate;
					string modString;
					double mod;
					if (Properties.TryGetValue("mod", out modString) && double.TryParse(modString, out mod))
						value = value % mod;
					if (Properties.ContainsKey("abs"))
						value = Math.Abs(value);
					if (Properties.ContainsKey("floor"))
						value = Math.Floor(value);
					if (Properties.ContainsKey("ceil"))
						value = Math.Ceiling(value);

					// If Culture is null, ToString falls back to the current culture.
					output = useLocalization ? value.ToString(numberFormat, Culture) : value.ToString(numberFormat, CultureInfo.InvariantCulture);
				}
			}
			return output;
		}
	}

	public class TextFormatter
	{
		/// <summary>
		/// One pending paired tag: the cloned symbol, the '&lt;' and '&gt;' positions of its
		/// opening tag in the parent's text, and its own inner text once the closing tag is found.
		/// The root node uses -1 positions and no symbol.
		/// </summary>
		private class SymbolNode
		{
			public ITextSymbol symbol;
			public int openSymbolStart;
			public int openSymbolEnd;
			public StringBuilder text;
			public SymbolNode parent;
		}

		public Dictionary<string, ITextSymbol> symbols = new Dictionary<string, ITextSymbol>();
		/// <summary>
		/// Initial capacity for builders created when the pool is empty; reused builders keep
		/// whatever capacity they grew to.
		/// </summary>
		public int stringBuilderAllocSize = 512;

		// sets the delimiter character
		protected readonly char symbolTerminator = '/';

		// what characters can seperate symbol tags (arguments can also be seperated with these)
		protected readonly char[] symbolSeperators = { ' ', ';' };

		// what characters can be used to designate a property value
		protected readonly char[] propertySeperators = { ':', '=' };

		/// <summary>
		/// Cleared builders returned by PoolStringBuilder, waiting for reuse by later Format calls
		/// on this instance.
		/// </summary>
		Stack<StringBuilder> unusedStringBuilders = new Stack<StringBuilder>();

		public CultureInfo Culture { get; set; }

		public TextFormatter()
		{
			
		}

		/// <summary>
		/// Keyed by Identifier, so registering a second symbol with the same identifier replaces
		/// the first; null is ignored.
		/// </summary>
		public void RegisterSymbol(ITextSymbol symbol)
		{
			if (symbol != null)
			{
				symbols[symbol.Identifier] = symbol;
			}
		}

		public bool DoesSymbolExist(string identifier)
		{
			return symbols.ContainsKey(identifier);
		}

		/// <summary>
		/// Linear search over the registered values, compared with the symbol's Equals.
		/// </summary>
		public bool DoesSymbolExist(ITextSymbol symbol)
		{
			return symbols.ContainsValue(symbol);
		}

		public void RemoveSymbol(string identifier)
		{
			symbols.Remove(identifier);
		}

		public void RemoveSymbol(ITextSymbol symbol)
		{
			if (symbol != null)
			{
				symbols.Remove(symbol.Identifier);
			}
		}

		/// <summary>
		/// Stamps this formatter's Culture onto the registered prototype, then returns a clone so
		/// each tag gets its own Properties. Returns null for an unknown identifier.
		/// </summary>
		public ITextSymbol GetSymbol(string identifier)
		{
			ITextSymbol output = null;
			symbols.TryGetValue(identifier, out output);
			if (output != null)
				output.Culture = Culture;
			return (output != null ? output.Clone() as ITextSymbol : null);
		}

		/// <summary>
		/// Null or empty input gives an empty string. The root builder goes back to the pool only
		/// after ToString, because pooling clears it.
		/// </summary>
		public string Format(string input)
		{
			string output = string.Empty;
			if (!string.IsNullOrEmpty(input))
			{
				var rootNode = new SymbolNode();
				rootNode.openSymbolStart = -1;
				rootNode.openSymbolEnd = -1;
				rootNode.parent = null;
				rootNode.symbol = null;
				rootNode.text = GetStringBuilder();

				rootNode.text.Append(input);
				ProcessNode(rootNode);

				output = rootNode.text.ToString();
				PoolStringBuilder(rootNode.text);
			}
			return output;
		}

		/// <summary>
		/// Scans node.text left to right and rewrites it in place. At most one paired tag is
		/// pending at a time. unclosedSymbols counts nested paired tags of any known identifier, so
		/// an inner closing tag cannot end the outer one. Example:
		/// &lt;upper&gt;a&lt;upper&gt;b&lt;/upper&gt;&lt;/upper&gt; opens at 0, counts up to 1 and
		/// back to 0, and the final closing tag matches.
		/// </summary>
		private void ProcessNode(SymbolNode node)
		{
			int tagOpenIndex = -1;
			int tagCloseIndex = -1;

			var subNode = (SymbolNode)null;

			int unclosedSymbols = 0;

			for (int i = 0; i < node.text.Length; i++)
			{
				char currentChar = node.text[i];

				// A later '<' replaces an earlier unmatched one, so a stray '<' does not break the
				// tag that follows.
				if (currentChar == '<')
				{
					tagOpenIndex = i;
				}
				else if (currentChar == '>')
				{
					if (tagOpenIndex >= 0)
					{
						tagCloseIndex = i;
						// Every '/' is removed from the tag text, so </upper> yields upper, and
						// property values cannot contain '/'.
						var symbolStr = node.text.ToString(tagOpenIndex + 1, tagCloseIndex - tagOpenIndex - 1).Replace("/", string.Empty);
						bool isClosingTag = node.text[tagOpenIndex + 1] == symbolTerminator;

						// Spaces and ';' separate the identifier from its properties, as in
						// <number key:gold;prec:2>.
						var identifiers = symbolStr.Split(symbolSeperators);
						if (identifiers != null && identifiers.Length > 0)
						{
							var tagIdentifier = identifiers[0];

							// if we have not found our opening tag, try to find it
							if (subNode == null)
							{
								var textSymbol = GetSymbol(tagIdentifier);
								if (textSymbol != null)
								{
									// process returns any additional identifiers it finds
									var properties = ProcessSymbolProperties(identifiers);
									textSymbol.Properties = properties;

									if (textSymbol.IsSelfEnclosing)
									{
										string symbolProcessed = textSymbol.Process(null);
										node.text.Remove(tagOpenIndex, tagCloseIndex - tagOpenIndex + 1);
										node.text.Insert(tagOpenIndex, symbolProcessed);
										// i lands on the last inserted character, so the loop's
										// i++ resumes just after the replacement and the inserted
										// text is not rescanned.
										i = tagOpenIndex + symbolProcessed.Length - 1;
										tagOpenIndex = -1;
										tagCloseIndex = -1;
										textSymbol = null;
									}
									else
									{
										subNode = new SymbolNode();
										subNode.symbol = textSymbol;
										subNode.openSymbolStart = tagOpenIndex;
										subNode.openSymbolEnd = tagCloseIndex;
										// The opening tag stays in the text until its matching
										// closing tag is found; then the whole span is replaced.
										continue;
									}
								}
								else
								{
									// Unknown tags are left in place as literal text.
									tagOpenIndex = -1;
									tagCloseIndex = -1;
								}
							}
							else
							{
								// Only a closing tag with the same identifier at nesting depth
								// zero ends the pending tag; any other tag falls to the else
								// branch.
								if (isClosingTag && unclosedSymbols == 0 && subNode.symbol.Identifier == tagIdentifier)
								{
									// we have found our closing tag (matching)
									var subNodeText = node.text.ToString(subNode.openSymbolEnd + 1, tagOpenIndex - subNode.openSymbolEnd - 1);
									subNode.text = GetStringBuilder();
									subNode.text.Append(subNodeText);
									subNode.parent = node;
									ProcessNode(subNode);

									string symbolProcessed = subNode.symbol.Process(subNode.text.ToString());
									node.text.Remove(subNode.openSymbolStart, tagCloseIndex - subNode.openSymbolStart + 1);
									node.text.Insert(subNode.openSymbolStart, symbolProcessed);

									PoolStringBuilder(subNode.text);

									i = subNode.openSymbolStart + symbolProcessed.Length - 1;
									subNode = null;
									tagOpenIndex = -1;
									tagCloseIndex = -1;
									continue;
								}
								else
								{
									var textSymbol = GetSymbol(tagIdentifier);
									if (textSymbol != null)
									{
										// Self-enclosing tags inside a pending pair are expanded
										// at once. They lie after openSymbolEnd, so the stored
										// opening positions stay valid.
										if (textSymbol.IsSelfEnclosing)
										{
											var properties = ProcessSymbolProperties(identifiers);
											textSymbol.Properties = properties;

											string symbolProcessed = textSymbol.Process(null);
											node.text.Remove(tagOpenIndex, tagCloseIndex - tagOpenIndex + 1);
											node.text.Insert(tagOpenIndex, symbolProcessed);
											i = tagOpenIndex + symbolProcessed.Length - 1;
											tagOpenIndex = -1;
											tagCloseIndex = -1;
											textSymbol = null;
										}
										else if (isClosingTag)
										{
											// Nested paired tags only move the depth counter;
											// their text is expanded later by the recursive call.
											unclosedSymbols--;
										}
										else
										{
											unclosedSymbols++;
										}
									}
								}
							}
						}
					}
					else
					{
						// A '>' with no preceding '<' stays as text.
						tagOpenIndex = -1;
						tagCloseIndex = -1;
					}
				}
			}
		}

		/// <summary>
		/// Skips the identifier at index 0. Each token splits on ':' or '=' into a name and a
		/// value, and anything after a second separator is ignored. A bare name maps to null, empty
		/// tokens from repeated separators are skipped, and a repeated name keeps its last value.
		/// Example: {number, key:gold, prec=2, abs} gives key=gold, prec=2, abs=null.
		/// </summary>
		private Dictionary<string, string> ProcessSymbolProperties(string[] identifiers)
		{
			var properties = new Dictionary<string, string>();
			for (int i = 1; i < identifiers.Length; i++)
			{
				string[] subIds = identifiers[i].Split(propertySeperators);
				if (subIds.Length >= 1 && !string.IsNullOrEmpty(subIds[0]))
				{
					if (subIds.Length >= 2)
					{
						properties[subIds[0]] = subIds[1];
					}
					else if (subIds.Length == 1)
					{
						properties[subIds[0]] = null;
					}
				}
			}
			return properties;
		}

		private StringBuilder GetStringBuilder()
		{
			StringBuilder output = null;
			if (unusedStringBuilders.Count > 0)
			{
				output = unusedStringBuilders.Pop();
			}
			else
			{
				output = new StringBuilder(stringBuilderAllocSize);
			}

			return output;
		}

		/// <summary>
		/// Clears the builder before pushing it, so GetStringBuilder always hands out an empty one.
		/// </summary>
		private void PoolStringBuilder(StringBuilder builder)
		{
			builder.Remove(0, builder.Length);
			unusedStringBuilders.Push(builder);
		}
	}

	/// <summary>
	/// Paired tag &lt;upper&gt;; works like LowercaseSymbol but calls ToUpper().
	/// </summary>
	public class UppercaseSymbol : ITextSymbol, ICloneable
	{
		#region ITextSymbol implementation

		public CultureInfo Culture { get; set; }

		public bool IsSelfEnclosing
		{
			get
			{
				return false;
			}
		}

		public string Identifier
		{
			get
			{
				return "upper";
			}
		}

		public Dictionary<string, string> Properties { get; set; }

		#endregion

		public object Clone()
		{
			var symbol = new UppercaseSymbol
			{
				Culture = Culture
			};
			return symbol;
		}

		public string Process(string input)
		{
			return input.ToUpper();
		}
	}
}
