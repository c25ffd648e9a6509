/*
 * Tests joining a game through a platform lobby, using LocalLobbies for the steam or galaxy
 * platform. LobbyHost is the lobby owner: it wraps a LobbyTests.Peer hosting on port 7395 under
 * the lobby user's id and answers each member who enters with lobby messages. WithLobbyHost sets
 * the game's platform user through an environment variable and enters the game's lobby beside the
 * host; in finally it clears the variable and the static lobby lists. Tests check that a
 * same-version lobby is listed and joined, and that a Steam lobby of another version is marked and
 * refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Common;
using Microsoft.Xna.Framework.Input;
using RCRU.Engine;
using RCRU.Screens;
using Xunit;

namespace RCRU.Tests
{
	[Collection("Game")]
	public class PlatformLobbyTests
	{
		/// <summary>A second Steam or Galaxy user on this machine hosting a game in a lobby as the game's host does: lobby data, then each
		/// member who enters gets this host's endpoints and a join token in lobby messages (Galaxy's in base 64).</summary>
		sealed class LobbyHost : IDisposable
		{
			public readonly LobbyTests.Peer peer;
			readonly LocalLobbies user;
			readonly ulong lobby;
			readonly bool steam;

			public LobbyHost(RCRUGame game, string platform, string version)
			{
				steam = platform == "steam";
				user = new LocalLobbies(platform, "Peer");
				peer = new LobbyTests.Peer(game, new[] { 7395 });
				// The peer hosts under the lobby user's id; the lobby data then carry the version,
				// definition hash and name that the listing is built from.
				peer.Host(user.user);
				lobby = user.Create(2, 4); // public
				user.SetData(lobby, "netver", version);
				user.SetData(lobby, "defhash", game.LobbyDefinitionHashString);
				user.SetData(lobby, "name", "Peer's game");
			}

			void Send(Action<BinaryWriter> write)
			{
				var message = new MemoryStream();
				write(new BinaryWriter(message));
				// Steam gets the raw bytes; the other platform gets them as base 64 ASCII text.
				user.Send(lobby, steam ? message.ToArray() : System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(message.ToArray())));
			}

			public void Step()
			{
				peer.Step();
				foreach (var e in user.Poll().Where(e => e.change == LocalLobbies.Change.Entered))
				{
					// Each entering user gets a side-channel token from the peer's network. The
					// first message, led by 0, gives the loopback and internal addresses, each as
					// a 4 byte, the address bytes and the port as a ushort; the second, led by 2,
					// gives the user's id and the token.
					int token = peer.network.SideChannelAdd(e.user);
					var endpoint = peer.network.GetInternalEndpoint();
					Send(bw =>
					{
						bw.Write((byte)0);
						foreach (var address in new[] { IPAddress.Loopback, endpoint.Address })
						{
							bw.Write((byte)4);
							bw.Write(address.GetAddressBytes());
							bw.Write((ushort)endpoint.Port);
						}
					});
					Send(bw =>
					{
						bw.Write((byte)2);
						bw.Write(e.user);
						bw.Write(token);
					});
				}
			}

			public void Dispose()
			{
				user.Leave(lobby);
				peer.Dispose();
			}
		}

		/// <summary>Runs the game signed in to the platform, its Join item showing lobbies, beside a lobby host.</summary>
		static void WithLobbyHost(string platform, string version, Action<GameDriver, LobbyHost> test)
		{
			string variable = platform == "steam" ? "RCRU_STEAM_USER" : "RCRU_GALAXY_USER";
			Environment.SetEnvironmentVariable(variable, "Tester " + version); // a user of its own, in no lobby yet
			try
			{
				using (var driver = new GameDriver())
				{
					LobbyTests.SkipToTitle(driver);
					using (var host = new LobbyHost(driver.game, platform, version))
					try
					{
						driver.AfterEachFrame = host.Step;
						LobbyTests.EnterLobby(driver, true);
						test(driver, host);
					}
					finally
					{
						driver.game.network?.Shutdown();
					}
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable(variable, null);
				// The lobby lists are static on LobbyScreen, so they are cleared for the next
				// test.
				LobbyScreen.publicLobbies = LobbyScreen.friendsOnlyLobbies = null;
			}
		}

		static void JoinsTheListedLobby(GameDriver driver, LobbyHost host)
		{
			var game = driver.game;
			// Z is repeated until a lobby join is active or pending; the network connection may
			// then take up to 600 frames.
			LobbyTests.PressUntil(driver, Keys.Z, () => game.IsLobbyActiveOrPending);
			driver.StepUntil(() => game.network.IsApplicationConnected, 600);
			Assert.Equal("Peer's game", game.network.GameInfo.Name);
			driver.StepUntil(() => host.peer.manager.GameState.GetPlayerIncludeInactive(1) != null, 60);
		}

		[Theory]
		[InlineData("steam")]
		[InlineData("galaxy")]
		public void ALobbyIsListedAndJoined(string platform)
		{
			WithLobbyHost(platform, RCRUGame.LobbyVersionString, (driver, host) =>
			{
				Assert.Equal("Peer's game", LobbyScreen.publicLobbies.Results.Single().name);
				JoinsTheListedLobby(driver, host);
			});
		}

		[Fact]
		public void ASteamLobbyOfAnotherVersionIsListedAndRefused()
		{
			WithLobbyHost("steam", "86", (driver, host) =>
			{
				// A lobby whose netver is not the game's is listed with wrongVersion. Z on it
				// shows the GameVersionMismatch line and leaves no lobby join active or pending.
				Assert.True(LobbyScreen.publicLobbies.Results.Single().wrongVersion);
				string refusal = driver.game.definitions.GetSingleString(Symbols.GameVersionMismatch, Language.EnUs);
				LobbyTests.PressUntil(driver, Keys.Z, () => driver.Top<LobbyScreen>()?.dialogueManager.CurrentLine?.line == refusal);
				Assert.False(driver.game.IsLobbyActiveOrPending);
			});
		}
	}
}
