// Stand-in for DOTween's value plug-ins (interpolation of floats, vectors, colours, strings), written from this project's calls.
using System;
using System.Text;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>How each kind of value goes from a start to an end for an eased progress.</summary>
	internal static class Values
	{
		private const string AllScrambleChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
		// Scrambled letters come from a fixed seed so that runs repeat.
		private static readonly System.Random scrambleRandom = new System.Random(7);

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * t;
		}

		public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			return new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t));
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
		}

		public static Color Lerp(Color a, Color b, float t)
		{
			return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
		}

		public static Vector2 Add(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x + b.x, a.y + b.y);
		}

		public static Vector3 Add(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Color Add(Color a, Color b)
		{
			return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		}

		/// <summary>
		/// The end text revealed letter by letter over the start text: the first letters are the end's,
		/// the rest are the start's (or scrambled letters). With rich text, tags are copied whole.
		/// </summary>
		public static string RevealText(string start, string end, float t, StringOptions options)
		{
			start = start ?? string.Empty;
			end = end ?? string.Empty;
			if (t >= 1f)
			{
				return end;
			}
			bool rich = options.richTextEnabled;
			int visible = CountVisible(end, rich);
			int shown = t <= 0f ? 0 : (int)(visible * t);

			StringBuilder builder = new StringBuilder();
			int index = 0;
			int count = 0;
			while (index < end.Length && count < shown)
			{
				int tagEnd = rich ? TagEnd(end, index) : -1;
				if (tagEnd >= 0)
				{
					builder.Append(end, index, tagEnd + 1 - index);
					index = tagEnd + 1;
					continue;
				}
				builder.Append(end[index]);
				index++;
				count++;
			}

			if (options.scrambleMode != ScrambleMode.None)
			{
				string chars = string.IsNullOrEmpty(options.scrambleChars) ? AllScrambleChars : options.scrambleChars;
				for (int i = shown; i < visible; i++)
				{
					builder.Append(chars[scrambleRandom.Next(chars.Length)]);
				}
			}
			else
			{
				int from = SkipVisible(start, shown, rich);
				if (from < start.Length)
				{
					builder.Append(start, from, start.Length - from);
				}
			}
			return builder.ToString();
		}

		private static int CountVisible(string text, bool rich)
		{
			int count = 0;
			int index = 0;
			while (index < text.Length)
			{
				int tagEnd = rich ? TagEnd(text, index) : -1;
				if (tagEnd >= 0)
				{
					index = tagEnd + 1;
					continue;
				}
				count++;
				index++;
			}
			return count;
		}

		private static int SkipVisible(string text, int visibleCount, bool rich)
		{
			int index = 0;
			int count = 0;
			while (index < text.Length && count < visibleCount)
			{
				int tagEnd = rich ? TagEnd(text, index) : -1;
				if (tagEnd >= 0)
				{
					index = tagEnd + 1;
					continue;
				}
				count++;
				index++;
			}
			return index;
		}

		/// <summary>The index of the '>' closing a tag that opens at index, or -1.</summary>
		private static int TagEnd(string text, int index)
		{
			if (text[index] != '<')
			{
				return -1;
			}
			return text.IndexOf('>', index + 1);
		}
	}
}
