// Stand-in for the RCRU engine: a level, here an empty room with player spawns; its behaviour comes from its path.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Pixel3D;
using RCRU.Engine.LevelBehaviours;

namespace RCRU.Engine.Levels
{
	public class Level
	{
		public const string GameSetupPath = "uilevels\\game-setup";

		public readonly string path;
		public readonly bool IsDefinedAsAnArena;
		public readonly Dictionary<string, Position> playerSpawns = new Dictionary<string, Position>();
		public readonly List<Shim> shims = new List<Shim>();
		public int backgroundShimsEndIndex = -1, foregroundShimsStartIndex = -1;
		public Rectangle cameraBounds = new Rectangle(-360, -20, 720, 264);
		public WeatherType weatherType;

		public Level(string path = null, bool isArena = false, WeatherType weatherType = WeatherType.Clear)
		{
			this.path = path;
			IsDefinedAsAnArena = isArena;
			this.weatherType = weatherType;
			playerSpawns.Add(Symbols.DefaultSpawn, new Position(-60, 0, 40));
		}

		public Position GetSpawn(string spawn, int playerIndex)
		{
			Position position;
			if (spawn == null || !playerSpawns.TryGetValue(spawn, out position))
			{
				using (var e = playerSpawns.Values.GetEnumerator())
				{
					position = e.MoveNext() ? e.Current : Position.Zero;
				}
			}
			position.X += 40 * playerIndex;
			return position;
		}

		public LevelBehaviour CreateBehaviour(RCRUGameState gameState)
		{
			LevelBehaviour behaviour;
			if (path == GameSetupPath)
			{
				behaviour = new GameSetupLevel();
			}
			else if (path != null && path.StartsWith("uilevels"))
			{
				behaviour = new MenuLevel();
			}
			else
			{
				behaviour = new LevelBehaviour();
			}
			behaviour.level = this;
			behaviour.gameState = gameState;
			behaviour.weatherType = weatherType;
			return behaviour;
		}

		public override string ToString()
		{
			return path;
		}
	}
}
