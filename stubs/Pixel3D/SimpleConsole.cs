// Stand-in for the Pixel3D engine: an on-screen log console; lines are kept for a while and shown in network developer mode.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pixel3D
{
	public class SimpleConsole
	{
		private const int MaxLines = 30;
		private const double LineLifetime = 10;

		private readonly List<(string text, double age)> lines = new List<(string, double)>();

		public void WriteLine(string text)
		{
			lock (lines)
			{
				lines.Add((text, 0));
				if (lines.Count > MaxLines)
				{
					lines.RemoveAt(0);
				}
			}
		}

		public void Update(double elapsedSeconds)
		{
			lock (lines)
			{
				for (int i = lines.Count - 1; i >= 0; i--)
				{
					double age = lines[i].age + elapsedSeconds;
					if (age > LineLifetime)
					{
						lines.RemoveAt(i);
					}
					else
					{
						lines[i] = (lines[i].text, age);
					}
				}
			}
		}

		public void Draw(SpriteBatch spriteBatch, SpriteFont font, Texture2D whitePixel, bool isNetworkMode)
		{
			if (!isNetworkMode)
			{
				return;
			}
			string text;
			lock (lines)
			{
				if (lines.Count == 0)
				{
					return;
				}
				var builder = new StringBuilder();
				foreach (var line in lines)
				{
					builder.AppendLine(line.text);
				}
				text = builder.ToString();
			}
			Vector2 size = font.MeasureString(text);
			spriteBatch.Begin();
			spriteBatch.Draw(whitePixel, new Rectangle(0, 0, (int)size.X + 8, (int)size.Y + 8), Color.Black * 0.6f);
			spriteBatch.DrawString(font, text, new Vector2(4, 4), Color.White);
			spriteBatch.End();
		}
	}
}
