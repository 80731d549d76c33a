/*
 * Collects text fragments in push order, each with no color, a foreground color, or a foreground
 * and background color. It can print them in color to the console, turn them into HTML, or join
 * them as plain text. Every renderer walks the same list from first push to last. The HTML and
 * plain-text forms drop part or all of the color data.
 */
using System.Collections.Generic;

namespace PerfConsole
{
	public class ColoredText
	{
		/// <summary>
		/// Fragments in the order they were pushed. Nothing here removes them, so rendering twice
		/// gives the same output.
		/// </summary>
		List<ColoredString> strings;

		public ColoredText()
		{
			strings = new List<ColoredString>();
		}

		public void Push(string str)
		{
			strings.Add(new ColoredString(str));
		}

		public void Push(string str, ColorHolder.Color strColor)
		{
			strings.Add(new ColoredString(str, strColor));
		}

		public void Push(string str, ColorHolder.Color strColor, ColorHolder.Color bgColor)
		{
			strings.Add(new ColoredString(str, strColor, bgColor));
		}

		public string RenderHtml()
		{
			string htmlString = "";
			foreach (ColoredString cs in strings)
			{
				if (cs.colorFlags == ColoredString.ColorFlag.None)
				{
					// Uncolored text goes into the HTML unchanged, with no font tag around it.
					htmlString += cs.str;
				}
				else
				{
					// The lowercased enum name becomes the HTML color, e.g. Color.Green gives
					// color="green". Only the foreground is written, even when the fragment also
					// has a background color.
					htmlString += "<font color=\"" + cs.fgColor.ToString().ToLower() + "\">";
					htmlString += cs.str;
					htmlString += "</font>";
				}
			}
			return htmlString;
		}
		
		public void Render()
		{
			foreach (ColoredString cs in strings)
			{
				if (cs.colorFlags == ColoredString.ColorFlag.None)
				{
					Output.Write(cs.str);
				}
				else
				{
					// The constructors only ever set ForeGround alone or ForeGround|BackGround, so
					// the else branch is the two-color case.
					if (cs.colorFlags == ColoredString.ColorFlag.ForeGround)
					{
						// The using block limits this ColorHolder to this one write; it is
						// disposed as soon as the fragment is printed.
						using (ColorHolder ch = new ColorHolder(cs.fgColor))
						{
							Output.Write(cs.str);
						}
					}
					else
					{
						using (ColorHolder ch = new ColorHolder(cs.fgColor, cs.bgColor))
						{
							Output.Write(cs.str);
						}
					}
				}
			}
			// One line break ends the whole text, not each fragment.
			Output.WriteLine();
		}

		public override string ToString()
		{
			string str = "";
			foreach (ColoredString cs in strings)
			{
				// Colors are dropped; only the text of each fragment is joined.
				str += cs.str;
			}
			return str;
		}

		/// <summary>
		/// Stores an individual string with color information. 
		/// The colorFlags variable tells whether the foreground and background colors
		///   are used when rendering.
		/// </summary>
		internal class ColoredString
		{
			internal string str;
			internal ColorHolder.Color fgColor;
			internal ColorHolder.Color bgColor;
			/// <summary>
			/// Renderers compare this whole value for equality and do not test single bits.
			/// </summary>
			internal ColorFlag colorFlags;

			[System.Flags]
			internal enum ColorFlag
			{
				None = 0x0,
				ForeGround = (1 << 0),
				BackGround = (1 << 1),
			}
			/// <summary>
			/// Color String
			/// </summary>
			/// <param name="str"></param>
			internal ColoredString(string str)
			{
				this.str = str;
				fgColor = ColorHolder.Color.Black;
				bgColor = ColorHolder.Color.Black;
				// Zero equals ColorFlag.None, so both colors are ignored when rendering.
				colorFlags = 0;
			}

			/// <summary>
			/// Colored String
			/// </summary>
			/// <param name="str"></param>
			/// <param name="color"></param>
			internal ColoredString(string str, ColorHolder.Color color)
			{
				this.str = str;
				fgColor = color;
				// Black is only a placeholder here, because the flags leave out BackGround and
				// Render then never reads bgColor.
				bgColor = ColorHolder.Color.Black;
				colorFlags = ColorFlag.ForeGround;
			}

			/// <summary>
			/// Color String with Background
			/// </summary>
			/// <param name="str"></param>
			/// <param name="color"></param>
			/// <param name="bgColor"></param>
			internal ColoredString(string str, ColorHolder.Color color, ColorHolder.Color bgColor)
			{
				this.str = str;
				fgColor = color;
				this.bgColor = bgColor;
				colorFlags = ColorFlag.ForeGround | ColorFlag.BackGround;
			}
		}
	}
}
