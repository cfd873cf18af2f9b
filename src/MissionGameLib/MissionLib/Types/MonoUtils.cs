/*
 * Measures and fits text drawn with an XNA SpriteFont. MeasureStringNear takes the font's measured
 * box and uses fixed per-character tables to estimate how much of its height is empty above and
 * below the visible glyphs. ScaleToArea calls it and picks a scale that fits the visible height,
 * and the width, into a target area. It returns the scaled size and an offset that aligns the
 * glyphs inside that area.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace MissionGameLib.MissionLib.Types
{
	public static class MonoUtils
	{
		/// <summary>
		/// Vertical split of a measured box, where TopSpace + RealHeight + BottomSpace equals
		/// Size.Y.
		/// </summary>
		public struct TextMeasures
		{
			public Vector2 Size { get; set; }
			public float TopSpace { get; set; }
			public float RealHeight { get; set; }
			public float BottomSpace { get; set; }
		}

		public struct TextCoords
		{
			public float Scale { get; set; }
			public Vector2 OriginalSize { get; set; }
			public Vector2 Size { get; set; }
			/// <summary>
			/// Offset to add to the area's origin when drawing at Scale. Its Y includes the scaled
			/// top gap, so the visible glyphs are aligned rather than the full box.
			/// </summary>
			public Vector2 Add { get; set; }
		}

		public static TextMeasures MeasureStringNear(this SpriteFont font, string text)
		{
			var r = new TextMeasures();
			r.Size = font.MeasureString(text);
			// Each gap is a percentage of Size.Y and starts at 100 as a no-match marker. Every
			// listed character lowers it through Math.Min, so the character with the smallest gap,
			// the tallest or deepest one, sets the result.
			byte topSpaceBack = 100;
			byte bottomSpaceBack = 100;
			foreach (char c in text)
			{
				if ("ABCDEFGHIJKLMNOPRSTUVWXYZ1234567890Qbdfhíkltij!#%&'()[]*/?@{}^`\"\\".IndexOf(c) >= 0)
				{
					topSpaceBack = Math.Min(topSpaceBack, (byte)29);
				}
				else if ("acemnorsuvwxzpqgy+:;<>".IndexOf(c) >= 0)
				{
					topSpaceBack = Math.Min(topSpaceBack, (byte)43);
				}
				else if ("$|".IndexOf(c) >= 0)
				{
					topSpaceBack = Math.Min(topSpaceBack, (byte)23);
				}
				else if ("Í".IndexOf(c) >= 0)
				{
					topSpaceBack = Math.Min(topSpaceBack, (byte)13);
				}
				else if (",.".IndexOf(c) >= 0)
				{
					topSpaceBack = Math.Min(topSpaceBack, (byte)74);
				}
				else if ("-".IndexOf(c) >= 0)
				{
					topSpaceBack = Math.Min(topSpaceBack, (byte)58);
				}
				else if ("=".IndexOf(c) >= 0)
				{
					topSpaceBack = Math.Min(topSpaceBack, (byte)51);
				}
				else if ("~".IndexOf(c) >= 0)
				{
					topSpaceBack = Math.Min(topSpaceBack, (byte)55);
				}
				else if ("_".IndexOf(c) >= 0)
				{
					topSpaceBack = Math.Min(topSpaceBack, (byte)88);
				}

				if ("ABCDEFGHIJKLMNOPRSTUVWXYZ1234567890abcdefhiklmnorstuvwxz!?%&.:íÍ".IndexOf(c) >= 0)
				{
					bottomSpaceBack = Math.Min(bottomSpaceBack, (byte)18);
				}
				else if ("gjypq|".IndexOf(c) >= 0)
				{
					bottomSpaceBack = Math.Min(bottomSpaceBack, (byte)1);
				}
				else if ("Q/$,\\;@".IndexOf(c) >= 0)
				{
					bottomSpaceBack = Math.Min(bottomSpaceBack, (byte)11);
				}
				else if ("[](){}".IndexOf(c) >= 0)
				{
					bottomSpaceBack = Math.Min(bottomSpaceBack, (byte)7);
				}
				else if ("+<>#".IndexOf(c) >= 0)
				{
					bottomSpaceBack = Math.Min(bottomSpaceBack, (byte)10);
				}
				else if ("'\"".IndexOf(c) >= 0)
				{
					bottomSpaceBack = Math.Min(bottomSpaceBack, (byte)54);
				}
				else if ("^*".IndexOf(c) >= 0)
				{
					bottomSpaceBack = Math.Min(bottomSpaceBack, (byte)45);
				}
				else if ("_".IndexOf(c) >= 0)
				{
					bottomSpaceBack = Math.Min(bottomSpaceBack, (byte)9);
				}
				else if ("=".IndexOf(c) >= 0)
				{
					bottomSpaceBack = Math.Min(bottomSpaceBack, (byte)32);
				}
				else if ("~".IndexOf(c) >= 0)
				{
					bottomSpaceBack = Math.Min(bottomSpaceBack, (byte)36);
				}
				else if ("-".IndexOf(c) >= 0)
				{
					bottomSpaceBack = Math.Min(bottomSpaceBack, (byte)39);
				}
				else if ("`".IndexOf(c) >= 0)
				{
					bottomSpaceBack = Math.Min(bottomSpaceBack, (byte)62);
				}
			}
			// A string with no listed character, such as one made only of spaces, keeps 100 and
			// gets no gap. Its RealHeight is then the full Size.Y.
			if (topSpaceBack == 100)
			{
				topSpaceBack = 0;
			}
			if (bottomSpaceBack == 100)
			{
				bottomSpaceBack = 0;
			}
			// For "Ag" with Size.Y 40, the top gap is 29 and the bottom gap is 1. That gives
			// TopSpace 11.6, BottomSpace 0.4 and RealHeight 28.
			r.TopSpace = r.Size.Y * topSpaceBack * 0.01f;
			r.BottomSpace = r.Size.Y * bottomSpaceBack * 0.01f;
			r.RealHeight = r.Size.Y - r.TopSpace - r.BottomSpace;
			return r;
		}

		public enum TextAlign
		{
			Start,
			Center,
			End
		}

		public static TextCoords ScaleToArea(this SpriteFont font, string text, Vector2 area, TextAlign alignX = TextAlign.Center, TextAlign alignY = TextAlign.Center)
		{
			var measures = MeasureStringNear(font, text);
			float scale = 1f;
			// A non-positive area component sets no limit on that axis, and with neither set the
			// scale stays 1. Height fits the visible height first, then the width can only shrink
			// the scale further.
			if (area.Y > 0f)
			{
				scale = area.Y / measures.RealHeight;
			}
			if (area.X > 0f)
			{
				scale = Math.Min(scale, area.X / measures.Size.X);
			}
			var r = new TextCoords();
			r.OriginalSize = measures.Size;
			r.Scale = scale;
			// The height is the scaled visible height, not the full font box.
			r.Size = new Vector2(measures.Size.X * scale, measures.RealHeight * scale);
			float addX = 0f;
			float addY = 0f;
			if (area.X > 0f)
			{
				// Start leaves addX at 0, and alignment applies only on an axis that has an area.
				switch (alignX)
				{
					case TextAlign.End: addX = area.X - r.Size.X; break;
					case TextAlign.Center: addX = (area.X - r.Size.X) * 0.5f; break;
				}
			}
			if (area.Y > 0f)
			{
				switch (alignY)
				{
					// With scale 0.5 and TopSpace 11.6, addY is -5.8, which moves the box up so
					// the glyph tops sit on the area's top edge.
					case TextAlign.Start: addY = -measures.TopSpace * scale; break;
					case TextAlign.End: addY = -measures.TopSpace * scale + area.Y - measures.RealHeight * scale; break;
					case TextAlign.Center: addY = -measures.TopSpace * scale + (area.Y - measures.RealHeight * scale) * 0.5f; break;
				}
			}
			r.Add = new Vector2(addX, addY);
			return r;
		}
	}
}
