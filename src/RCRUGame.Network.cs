/*
 * Part of the game class covering window and camera layout, keyboard input capture, emergency
 * shutdown, definition hashing, peer-to-peer session setup, camera targeting, some in-game and
 * debug drawing, and desync dump export. SerializeDefinitions computes the definition hash and
 * signature bytes. StartNetwork advertises those bytes as game info, and LobbyDefinitionHashString
 * exposes them to lobbies. StartNetwork must create the network before StartNetworkGame or Connect
 * can run; those two build the rollback driver whose presence defines IsNetworkGame. Desync dumps
 * are rate-limited, written under the documents or saves folder, and a comparative dump may then
 * be uploaded in the background.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Common;
using static Common.GlobalInput;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RCRU;
using RCRU.Configuration;
using RCRU.Engine;
using RCRU.Engine.Actors;
using RCRU.Engine.Controllers;
using RCRU.Engine.LocalData;
using RCRU.Screens;
using Galaxy.Api;
using NLog;
using NLog.Conditions;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;
using NetworkXNA;
using Pixel3D;
using Pixel3D.Animations;
using Pixel3D.Global;
using Serialization;
using Serialization.Context;
using fwd.p2p;
using fwd.p2p.Config;
using fwd.p2p.Diagnostics;
using fwd.rollback;
using static Common.GlobalInput.Gamepad;
using System.Runtime.ExceptionServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using RCRU.Engine.StateProvider;
using RCRU.Engine.LocalData.OptionsOverrides;

namespace RCRU
{
	public partial class RCRUGame : Game, IAcceptsDesyncDumps
	{
		private void UpdateCameraWindows()
		{
			// The root camera spans the whole back buffer at the current zoom; every other camera
			// below derives from it, so this must run again whenever the back buffer or zoom
			// changes.
			var presentationParameters = GraphicsDevice.PresentationParameters;
			rootCamera.SetRootWindow(presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight, zoom);
			rootCamera.ContentTargetProportional = new Vector2(0f, 0f);

			if (debugSplitCameras)
			{
				// Integer division gives any odd pixel to the menu half: a 641-wide root gives the
				// game 320 columns and the menu 321.
				var halfWidth = rootCamera.ContentSize.X / 2;
				gameRootCamera.SetFromParent(rootCamera, new Microsoft.Xna.Framework.Rectangle(0, 0, halfWidth, rootCamera.ContentSize.Y), 1, false);
				menuRootCamera.SetFromParent(rootCamera, new Microsoft.Xna.Framework.Rectangle(halfWidth, 0, rootCamera.ContentSize.X - halfWidth, rootCamera.ContentSize.Y), 1, false);
			}
			else
			{
				gameRootCamera.SetFromParent(rootCamera, false);
				menuRootCamera.SetFromParent(rootCamera, false);
			}

			var effectBorder = 0;
			// With a screen effect active the game and HUD render into a fixed 360x224 target,
			// plus a border on each side that only CRT uses (6 pixels, giving 372x236); other
			// effects keep a zero border. Without an effect the target simply follows the game
			// root camera.
			if (postProcess != null && postProcess.screenEffect != ScreenEffect.None)
			{
				if (postProcess.screenEffect == ScreenEffect.CRT)
				{
					effectBorder = 6;
				}
				gameAndHudRenderTargetCamera.SetRootWindow(360 + 2 * effectBorder, 224 + 2 * effectBorder, 1);
			}
			else
			{
				gameAndHudRenderTargetCamera.SetFromParent(gameRootCamera, true);
			}

			// hud camera keeps same size, gameCamera is inside a bit
			var hudRectForGameCamera = new Microsoft.Xna.Framework.Rectangle(effectBorder, effectBorder, gameAndHudRenderTargetCamera.ContentSize.X - 2 * effectBorder, gameAndHudRenderTargetCamera.ContentSize.Y - 2 * effectBorder);
			// The game view starts 31 rows below the top border and gives up 56 rows in total, so
			// 25 rows stay below it for the HUD; with CRT that is y = 37 and height 236 - 56 - 12
			// = 168.
			var gameCameraRectangle = new Microsoft.Xna.Framework.Rectangle(0, 31 + effectBorder, gameAndHudRenderTargetCamera.ContentSize.X, gameAndHudRenderTargetCamera.ContentSize.Y - 56 - 2 * effectBorder);
			hudCamera.SetFromParent(gameAndHudRenderTargetCamera, hudRectForGameCamera, 1, false);
			// Without the HUD the game camera fills the whole render target instead of the inset
			// rectangle.
			if (!showHud)
				gameCamera.SetFromParent(gameAndHudRenderTargetCamera, false);
			else
				gameCamera.SetFromParent(gameAndHudRenderTargetCamera, gameCameraRectangle, 1, false);

			// keep screen centered
			screenCameraContentRectangle = ScreenManager.CreateNativeCenterRectangle(hudCamera.ContentSize);
			screenCamera.SetFromParent(hudCamera, screenCameraContentRectangle, 1, true);
			screenCamera.WorldTarget = Pixel3D.Position.Zero;
			screenCamera.ContentTargetProportional = new Vector2(0.5f, 1f);
			// The border offset is added only after screenCamera has been set, so the camera
			// itself ignores it and only later readers of screenCameraContentRectangle see the
			// shifted position.
			screenCameraContentRectangle.X += effectBorder;
			screenCameraContentRectangle.Y += effectBorder;
		}

		/// <summary>
		/// Runs as the subclassed Win32 window procedure. The original procedure always handles the
		/// message first, and its result is then adjusted or replaced for the messages below.
		/// </summary>
		private unsafe IntPtr CustomWndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
		{
			IntPtr retval = Win32.CallWindowProc(originalWndProc, hWnd, msg, wParam, lParam);
			switch (msg)
			{
				case Win32.WM_GETMINMAXINFO: // minmax
					{
						// Sizes the window so that its client area cannot be dragged smaller than
						// 360x224, adding the frame size that the current window styles need.
						Win32.RECT r = new Win32.RECT(0, 0, 360, 224);
						uint _style = Win32.GetWindowLong(Window.Handle, Win32.GWL_STYLE), _exStyle = Win32.GetWindowLong(Window.Handle, Win32.GWL_EXSTYLE);
						Win32.AdjustWindowRectEx(ref r, _style, false, _exStyle);
						Win32.MINMAXINFO* mmi = (Win32.MINMAXINFO*)lParam;
						mmi->ptMinTrackSize.X = r.right - r.left;
						mmi->ptMinTrackSize.Y = r.bottom - r.top;
					}
					break;
				case Win32.WM_GETDLGCODE: // get dialog code: want all keys
					// Asks for every key, so dialog-style keyboard navigation does not take arrows
					// or tabs away from the game.
					retval = (IntPtr)((int)retval | Win32.DLGC_WANTALLKEYS);
					break;
				case Win32.WM_INPUTLANGCHANGE: // input language change
					// Re-attaches the saved input method context after a language switch, so IME
					// text entry keeps working.
					Win32.ImmAssociateContext(hWnd, hIMC);
					retval = (IntPtr)1;
					break;
				case Win32.WM_KEYDOWN: // keydown
					// Edit and navigation keys do not produce WM_CHAR, so they are turned into
					// signal characters here and share the text queue with typed characters.
					switch ((int)wParam)
					{
						// Edit
						case Win32.VK_PRIOR: Common.GlobalInput.Input.EnqueueCharacter(SignalChar.PageUp); break;
						case Win32.VK_NEXT: Common.GlobalInput.Input.EnqueueCharacter(SignalChar.PageDown); break;
						case Win32.VK_END: Common.GlobalInput.Input.EnqueueCharacter(SignalChar.End); break;
						case Win32.VK_HOME: Common.GlobalInput.Input.EnqueueCharacter(SignalChar.Home); break;
						case Win32.VK_LEFT: Common.GlobalInput.Input.EnqueueCharacter(SignalChar.ArrowLeft); break;
						case Win32.VK_UP: Common.GlobalInput.Input.EnqueueCharacter(SignalChar.ArrowUp); break;
						case Win32.VK_RIGHT: Common.GlobalInput.Input.EnqueueCharacter(SignalChar.ArrowRight); break;
						case Win32.VK_DOWN: Common.GlobalInput.Input.EnqueueCharacter(SignalChar.ArrowDown); break;
						case Win32.VK_INSERT: Common.GlobalInput.Input.EnqueueCharacter(SignalChar.Insert); break;
						case Win32.VK_DELETE: Common.GlobalInput.Input.EnqueueCharacter(SignalChar.Delete); break;
					}
					break;
				case Win32.WM_CHAR: // char
					// Bit 29 of lParam is the context code, which is set when ALT is held, so ALT
					// combinations are left out of the text queue.
					if (((int)lParam & (1 << 29)) == 0)
					{
						Common.GlobalInput.Input.EnqueueCharacter(unchecked((char)(int)wParam));
						retval = IntPtr.Zero;
					}
					break;
				case Win32.WM_IME_SETCONTEXT: // IME set context
					// A wParam of 1 means the window is being activated, and the saved IME context
					// is attached again then.
					if ((int)wParam == 1)
						Win32.ImmAssociateContext(hWnd, hIMC);
					break;
			}
			return retval;
		}
		/// <summary>
		/// Sets up text and edit-key capture. It must run once the window handle exists, because
		/// the Win32 branch subclasses that handle and reads its IME context.
		/// </summary>
		private void InstallCustomWndProc()
		{
			if (!OperatingSystem.IsWindows())
			{
				// No Win32 window procedure here: typed characters and edit keys come from MonoGame's window events.
				Window.TextInput += (sender, e) => Common.GlobalInput.Input.EnqueueCharacter(e.Character);
				Window.KeyDown += (sender, e) =>
				{
					// These key values line up by position with the SignalChar array below and
					// with the Win32 cases above (PageUp, PageDown, End, Home, the four arrows,
					// Insert, Delete), so index i maps one to the other.
					int i = Array.IndexOf(new[] { 33, 34, 35, 36, 37, 38, 39, 40, 45, 46 }, (int)e.Key);
					if (i >= 0)
						Common.GlobalInput.Input.EnqueueCharacter(new[] { SignalChar.PageUp, SignalChar.PageDown, SignalChar.End, SignalChar.Home, SignalChar.ArrowLeft,
							SignalChar.ArrowUp, SignalChar.ArrowRight, SignalChar.ArrowDown, SignalChar.Insert, SignalChar.Delete }[i]);
				};
				return;
			}
			// Keeping the delegate in a field stops the garbage collector from freeing it while
			// native code still holds the function pointer made from it.
			customWndProcKeepAlive = CustomWndProc;
			// The previous procedure is saved so that CustomWndProc can pass every message on to
			// it first.
			originalWndProc = (IntPtr)Win32.SetWindowLong(Window.Handle, Win32.GWL_WNDPROC, (int)Marshal.GetFunctionPointerForDelegate(customWndProcKeepAlive));
			hIMC = Win32.ImmGetContext(Window.Handle);
		}

		/// <summary>
		/// Tears the game down in a hurry. Each step is wrapped on its own so that one failure does
		/// not stop the rest.
		/// </summary>
		public void Obliterate()
		{
			// do our best in rushing out partially complete game destruction with no other code interference
			try
			{
				// Reflection clears the host's Idle, Activated and Deactivated handlers, so the
				// framework does not call back into a half-destroyed game.
				var host = typeof(Microsoft.Xna.Framework.Game).GetField("host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
				host.GetType().BaseType.GetField("Idle", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, null);
				host.GetType().BaseType.GetField("Activated", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, null);
				host.GetType().BaseType.GetField("Deactivated", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, null);
			}
			catch { }     // Will happen if Mono is being used (different implementation)

			try { if (fixupXnaClock != null) fixupXnaClock.EmergencyStop(); } catch { }
			try { Engine.Audio.SafeSoundEffect.MasterVolume = 0; } catch { }
			// Disposing the device and hiding the form stops drawing and removes the window from
			// view without going through the normal exit path.
			try { if (GraphicsDevice != null && !GraphicsDevice.IsDisposed) GraphicsDevice.Dispose(); } catch { }
			try { if (Window != null) (Control.FromHandle(Window.Handle) as Form).Hide(); } catch { }
		}

		public Value128 DefinitionHash
		{
			get
			{
				return definitionHash;
			}
		}

		/// <summary>
		/// Runs only once: once definitionTable is set, later calls return at once. Definitions are
		/// serialized into a hashing stream, so no bytes are kept; only the object table and the
		/// hash remain.
		/// </summary>
		private void SerializeDefinitions(RCRU.Engine.Definitions definitions)
		{
			if (definitionTable != null)
				return;

			var hashingStream = new HashingStream();
			var writeDefinitionData = new BinaryWriter(hashingStream);

			var serializeContext = new SerializeContext(writeDefinitionData, serializeValidation: true, definitionObjectTable: null);
			GameStateManager.SerializeDefinitionFields(serializeContext, writeDefinitionData, definitions);
			// The object table lets later game-state serialization refer to definition objects
			// through the table instead of writing their contents.
			definitionTable = serializeContext.GetAsDefinitionObjectTable();
			definitionHash = hashingStream.GetHash();
			definitionHashSignatureBytes = definitionHash.ToBytes();
			// Beta builds put four zero bytes in front of the signature, so beta and non-beta
			// peers advertise different game info even when their definitions hash the same.
			if (beta)
				definitionHashSignatureBytes = Enumerable.Repeat((byte)0, 4).Concat(definitionHashSignatureBytes).ToArray();
			Log.Current.Info("Definition Hash = " + definitionHash);
		}

		/// <summary>
		/// Debug check. It serializes the definitions again and throws if the hash differs from the
		/// one recorded at startup. It then serializes the full game state against the definition
		/// table, writing report files into the working directory along the way.
		/// </summary>
		private void TestSerializer()
		{
			var hashingStream = new HashingStream();
			var writeDefinitionData = new BinaryWriter(hashingStream);

			// this ought to catch partially-loaded definitions... don't use writeDefinitionData.Length Though, since it can't seek
			var serializeContext = new SerializeContextWithStatistics(writeDefinitionData, definitionObjectTable: null);
			GameStateManager.SerializeDefinitionFields(serializeContext, writeDefinitionData, definitions);
			using (var objectTableStream = new StreamWriter("Definition Object Table.txt"))
				serializeContext.WriteObjectTableReport(objectTableStream);
			using (var typeGraphStream = new StreamWriter("Definition Type Graph.txt"))
				serializeContext.WriteSerializationTypeGraph(typeGraphStream, new[] { typeof(State) }.ToList()); // ignore all states

			var hash = hashingStream.GetHash();
			if (definitionHash != hash)
				throw new Exception("Definition data was changed at runtime!!");

			// Do full-game serialization now

			using (var writeGameStateData = new BinaryWriter(new MemoryStream()))
			{
				var serializeContext1 = new SerializeContextWithStatistics(writeGameStateData, definitionTable);
				var gameState = gameStateManager.GameState;
				Field.Serialize<RCRUGameState>(serializeContext1, writeGameStateData, ref gameState);
				using (var objectTableStream = new StreamWriter("State Object Table.txt"))
					serializeContext1.WriteObjectTableReport(objectTableStream);
				using (var typeGraphStream = new StreamWriter("State Type Graph.txt"))
					serializeContext1.WriteSerializationTypeGraph(typeGraphStream, null);
				using (var serializationGraphStream = new StreamWriter("State Graph.txt"))
					serializeContext1.WriteSerializationGraph(serializationGraphStream);
			}
		}

		/// <summary>
		/// Prints the average time per run: definitions over 5 runs without validation, and game
		/// state over 100 runs into throwaway memory streams.
		/// </summary>
		private void BenchmarkSerializer()
		{
			var def = Stopwatch.StartNew();
			for (int i = 0; i < 5; i++)
			{
				var hashingStream = new HashingStream();
				var writeDefinitionData = new BinaryWriter(hashingStream);
				var serializeContext = new SerializeContext(writeDefinitionData, serializeValidation: false, definitionObjectTable: null);
				GameStateManager.SerializeDefinitionFields(serializeContext, writeDefinitionData, definitions);
			} var defTime = def.Elapsed;
			Console.WriteLine("Definition serialize time = {0}ms", defTime.TotalMilliseconds / 5);
			var sw = Stopwatch.StartNew();
			for (int i = 0; i < 100; i++)
			{
				using (var writeGameStateData = new BinaryWriter(new MemoryStream()))
				{
					var serializeContext1 = new SerializeContextWithStatistics(writeGameStateData, definitionTable);
					var gameState = gameStateManager.GameState;
					Field.Serialize<RCRUGameState>(serializeContext1, writeGameStateData, ref gameState);
				}
			} var endTime = sw.Elapsed;
			Console.WriteLine("State serialize time = {0}ms", endTime.TotalMilliseconds / 100);
		}

		/// <summary>
		/// Only a live rollback driver marks a network game; holding a network object alone does
		/// not.
		/// </summary>
		public bool IsNetworkGame { get { return rollbackDriver != null; } }
		/// <summary>
		/// True if either the Steam or the Galaxy lobby is active or pending.
		/// </summary>
		public bool IsLobbyActiveOrPending
		{
			get
			{
				bool result = false;
				result |= Steam_IsLobbyActiveOrPending;
				result |= Galaxy_IsLobbyActiveOrPending;
				return result;
			}
		}
		public bool CanStartOrJoinNetworkGame { get { return rollbackDriver == null && !IsLobbyActiveOrPending; } }

		/// <summary>
		/// Does nothing if the network already exists. A user port overrides the known port list
		/// only when it lies in 0 to 65535; any other value, such as -1, keeps knownPorts.
		/// </summary>
		public void StartNetwork()
		{
			if (network != null)
				return;

			int[] ports = knownPorts;
			if (userPort >= 0 && userPort <= 65535)
				ports = new[] { userPort };

			// The version here and LobbyVersionString both use 87; peers are matched on this
			// together with the definition signature bytes.
			var info = new NetworkAppConfig(
				applicationName: "RCRU",
				knownPorts: ports,
				version: 87,
				gameInfoData: definitionHashSignatureBytes);

			var combinedLogHandler = new DuplexNetworkLogHandler(new SimpleConsoleWriter(console));
			network = new P2PNetwork(info, combinedLogHandler, badNetworkSimPreset.GetPreset());

			// Both store integrations hear about the discovered external endpoint; each handler
			// decides whether it has a use for it.
			network.OnExternalEndpointDiscovered += Steam_ExternalEndpointDiscovered;
			network.OnExternalEndpointDiscovered += Galaxy_ExternalEndpointDiscovered;
		}

		/// <summary>
		/// Clears the driver first, removes all local players and marks the state as networked, so
		/// the session starts with no players. Joining clients also jump to the definitions'
		/// VeryBoringLevel.
		/// </summary>
		private RollbackDriver CreateRollbackDriverAndGame(bool setVeryBoringLevel)
		{
			rollbackDriver = null;
			gameStateManager.LocalRemoveAllPlayers();

			// remove dialogue since players are removed and no one can advance it
			gameStateManager.GameState.dialogue.Clear();

			gameStateManager.GameState.networkedGame = true;
			if (setVeryBoringLevel)
			{
				localUpdateContext.LocalSetAsCurrentLevel(definitions.VeryBoringLevel, null);
				localUpdateContext.GameState.teleportTimer = -1000;
			}

			rollbackDriver = new RollbackDriver(gameStateManager, this, network, ticksPerFrame: 17);
			return rollbackDriver;
		}

		/// <summary>
		/// Returns the shared empty list until the network and its discovery exist, so callers
		/// never get null.
		/// </summary>
		public IList<DiscoveredGame> GetDiscoveredGames()
		{
			if (network == null || network.Discovery == null)
				return NoDiscoveredGames;
			return network.Discovery.Items;
		}

		/// <summary>
		/// Returns null when resolving fails, including when the network has not been started,
		/// because that exception is also caught here; the error is logged with the server's
		/// display name.
		/// </summary>
		public IPEndPoint ResolveEndpoint(ServerEntry server)
		{
			IPEndPoint endpoint = null;
			try
			{
				endpoint = network.ParseAndResolveEndpoint(server.host);
			}
			catch (Exception e)
			{
				var errorString = string.Format("Could not resolve endpoint: {0}", server.DisplayName);
				Log.Current.Error(errorString, e);
			}
			return endpoint;
		}

		/// <summary>
		/// Stops LAN discovery and builds a fresh rollback driver before connecting. Any exception
		/// is logged and turned into false.
		/// </summary>
		public bool Connect(string playerName, byte[] playerData, IPEndPoint endpoint)
		{
			try
			{
				Log.Current.Info("Connecting to game at " + endpoint);
				network.StopDiscovery();
				network.ConnectToGame(CreateRollbackDriverAndGame(true), playerName, playerData, endpoint, 0, 0); // 0, 0 are unknown player id, max players
			}
			catch (Exception e)
			{
				Log.Current.Error("Could not connect to game at " + endpoint, e);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false when there is no network, a session is already active, a Steam lobby is
		/// active or pending, or the type is unknown or needs a store that is not available.
		/// Missing names fall back to the localized defaults.
		/// </summary>
		public bool StartNetworkGame(Language language, NetworkGameType networkGameType, byte[] playerData, string playerName, string gameName)
		{
			if (network == null)
				return false;

			// cannot start a game if we are already in one
			if (network.IsActive)
				return false;

			// cannot start a game if we are already hosting a lobby (can only do one at a time)
			if (Steam_IsLobbyActiveOrPending)
				return false;

			playerName = playerName ?? definitions.GetSingleString(Symbols.DefaultPlayerName, language);
			gameName = gameName ?? definitions.GetSingleString(Symbols.DefaultGameName, language);

			bool supportsExternalAuthentication = false;
			bool negotiateEndpoints = false;
			UInt64 sideChannelAddress = 0;

			// Internet sets external authentication but no endpoint negotiation and no
			// side-channel address (0), then falls into LanOnly. Store types also negotiate
			// endpoints and open a lobby, trying Steam before Galaxy, and use that user id as the
			// side-channel address.
			switch (networkGameType)
			{
				case NetworkGameType.Internet:
					supportsExternalAuthentication = true;
					goto case NetworkGameType.LanOnly;

				case NetworkGameType.SteamOrGalaxyInviteOnly:
				case NetworkGameType.SteamOrGalaxyFriendsOnly:
				case NetworkGameType.SteamOrGalaxyPublic:
					supportsExternalAuthentication = true;
					negotiateEndpoints = true;

					if (SteamIntegration.Available)
					{
						sideChannelAddress = Steamworks.SteamUser.GetSteamID().m_SteamID;
						Steam_StartLobby(networkGameType.AsSteamLobbyType());
						goto case NetworkGameType.LanOnly;
					}
					else if (GalaxyIntegration.Online)
					{
						sideChannelAddress = GalaxyInstance.User().GetGalaxyID().ToUint64();
						Galaxy_StartLobby(networkGameType.AsGalaxyLobbyType());
						goto case NetworkGameType.LanOnly;
					}
					else
						return false;

				case NetworkGameType.LanOnly:
					network.StopDiscovery();
					network.StartGame(CreateRollbackDriverAndGame(false), playerName, playerData, gameName, supportsExternalAuthentication, negotiateEndpoints, sideChannelAddress);
					return true;
			}
			return false;	// unrecognized game type
		}

		/// <summary>
		/// Pumps the network each frame once it exists.
		/// </summary>
		private void UpdateNetwork()
		{
			if (network != null)
				network.Update();
		}

		/// <summary>
		/// Joins the game named by the startup argument, if there is one. Resolution failure shows
		/// a network panic instead of connecting. The join sends no player data.
		/// </summary>
		private void ProcessStartupJoinGame()
		{
			if (startupJoinGame != null)
			{
				// get ip endpoint from string
				IPEndPoint endpoint = null;
				try
				{
					StartNetwork();
					endpoint = network.ParseAndResolveEndpoint(startupJoinGame);
				}
				catch
				{
					NetworkPanic(Symbols.NetworkPanic_CouldNotResolveGameHost);
					return;
				}

				Connect(localSettings.playerName, null, endpoint);
			}
		}

		/// <summary>
		/// Kept in step with the version passed in StartNetwork, so lobby filtering and peer
		/// matching agree.
		/// </summary>
		public static string LobbyVersionString
		{
			get
			{
				ushort buildVersion = 87;
				return buildVersion.ToString();
			}
		}
		public string LobbyDefinitionHashString
		{
			get { return Convert.ToBase64String(definitionHashSignatureBytes); }
		}
		/// <summary>
		/// True only for an active server session that was started with side-channel
		/// authentication, which StartNetworkGame sets for the Internet and store types.
		/// </summary>
		public bool IsGameServerForLobby
		{
			get
			{
				return network != null && network.IsActive && network.IsServer && network.GameInfo.SideChannelAuth;
			}
		}

		private void UpdateCameraTargeting(Camera gameCamera)
		{
			DevKey.Toggle(DevModes.Display, Microsoft.Xna.Framework.Input.Keys.OemComma, "Camera force single focus", ref devCameraSingleFocus);

			// determine player index to target
			// dev toggle to force all clients to follow a specific player index
			// network target of self
			cameraDirector.camera = gameCamera;
			// Target choice, in order: the dev forced index, then the local peer's first assigned
			// player in a network game, then the only player if exactly one exists; otherwise -1.
			// An editor camera lock skips targeting, but fades still update.
			if (!editorLockCamera)
			{
				int firstAssignedPlayerIndex = -1;
				if (devCameraSingleFocus)
					firstAssignedPlayerIndex = devCameraFocusTarget;
				else if (IsNetworkGame && network != null && network.LocalPeerInfo != null)
					firstAssignedPlayerIndex = network.LocalPeerInfo.InputAssignment.GetFirstAssignedPlayerIndex();
				else
				{
					var players = gameStateManager.GameState.GetAllPlayers(true);
					if (players.Count == 1)
						firstAssignedPlayerIndex = players.GetFirstPlayerIndex();
				}

				cameraDirector.Update(gameStateManager.GameState, firstAssignedPlayerIndex);
			}

			fadeDirector.Update(gameStateManager.GameState);
		}

		private void DrawDebugInterfaceOverlays(Camera rootCamera)
		{
			if (!rootCamera.IsViewportValid)
				return;

			// The console draws in network mode only while the Network dev mode is on and Control
			// is held.
			GraphicsDevice.Viewport = rootCamera.Viewport;
			var isNetworkMode = DevMode.Current == DevModes.Network && Input.Control;
			console.Draw(sb, debugFontSmall, whitePixel, isNetworkMode);
			
			if (DevKey.ShowHelp)
			{
				dt.Begin(new Vector2(20, 20));
				dt.WriteLine(DevKey.GenerateHelpText());
				dt.End();
			}
		}

		/// <summary>
		/// Tiles the rain frame across the camera view. The modulo is corrected for negative
		/// coordinates so that tiles stay on a fixed world grid: for X = -10 and width 64, -10 % 64
		/// = -10 becomes 54, so tiling starts at -64.
		/// </summary>
		private void DrawRainFall()
		{
			var rainFrame = rainfallPlayer.animation.cachedBounds; // should be all equal bounds, just yanked a choice one
			var cameraBounds = gameCamera.WorldZeroBounds;
			var startX = cameraBounds.X % rainFrame.Width;
			if (startX < 0) startX += rainFrame.Width;
			var startY = cameraBounds.Y % rainFrame.Height;
			if (startY < 0) startY += rainFrame.Height;

			// Loops run one frame past the top and right edges so that partly visible tiles are
			// still drawn.
			for (int y = cameraBounds.Y - startY; y < cameraBounds.WorldTop() + rainFrame.Height; y += rainFrame.Height)
				for (int x = cameraBounds.X - startX; x < cameraBounds.Right + rainFrame.Width; x += rainFrame.Width)
					rainfallPlayer.CurrentFrame.Draw(drawContext, new Position(x - rainFrame.startX, y - rainFrame.startY, 0), false);
		}

		/// <summary>
		/// Draws a player's tag at the camera edge when that player is off screen. Dead players,
		/// story ballistic states, pending teleports and levels without players are skipped first.
		/// </summary>
		private void DrawPlayerIndicators(Character character)
		{
			// first check if player bounds are on camera
			if (character.HasNoHealth)
				return;

			if (character.CurrentState is Character.StoryBallisticState)
				return;

			var state = gameStateManager.GameState;
			if (state.HasPendingTeleport)
				return;

			if (state.currentLevelBehaviour.NoPlayers)
				return;

			var cameraBounds = gameCamera.WorldZeroBounds;
			var position = character.position.ToWorldZero;

			// A cheap point test comes first; the alpha mask bounds are checked only when the
			// origin is outside. A teleporting player always counts as off camera.
			bool onCamera = cameraBounds.Contains(position);
			bool isTeleporting = state.IsPlayerTeleporting(character);
			if (isTeleporting)
				onCamera = false;
			if (!onCamera)
			{
				// check bounds this time
				var alphaMask = character.GetAlphaMask();
				var onCamera2 = cameraBounds.Intersects(alphaMask.Bounds);
				if (isTeleporting)
					onCamera2 = false;

				if (!onCamera2)
				{
					// Only player indices 0 to 3 have tags; any other index throws.
					var playerIndex = ((PlayerController)character.controller).playerIndex;
					var displayIndicator = playerIndex == 0 ? state.definitions.hud[PlayerOneTags] :
						playerIndex == 1 ? state.definitions.hud[PlayerTwoTags] :
						playerIndex == 2 ? state.definitions.hud[PlayerThreeTags] :
						playerIndex == 3 ? state.definitions.hud[PlayerFourTags] :
						null;
					if (displayIndicator == null) throw new ArgumentException();

					// Only X is clamped, to 7 pixels inside either edge; Y keeps the player's own
					// value.
					if (position.X < cameraBounds.Left) position.X = cameraBounds.Left + 7;
					if (position.X > cameraBounds.Right) position.X = cameraBounds.Right - 7;

					displayIndicator.Frames[0].Draw(drawContext, position.AsPosition(), false);
				}
			}
		}

		private RCRUGameState GameState { get { return gameStateManager.GameState; } }

		/// <summary>
		/// Points debug view, ambient sound and camera targeting at the current game state after it
		/// is replaced.
		/// </summary>
		private void GameStateChanged()
		{
			stateDebugView.gameState = gameStateManager.GameState;
			ambientSoundManager.InvalidateGameState(gameStateManager.GameState);
			UpdateCameraTargeting(gameCamera);
		}

		/// <summary>
		/// Reads the embedded version text. Any failure, such as a missing resource, leaves
		/// "&lt;not found&gt;". Only newlines are trimmed from the ends.
		/// </summary>
		private static string GetGitHash()
		{
			string version = "<not found>";
			try
			{
				using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RCRU.version.txt"))
				using (StreamReader reader = new StreamReader(stream))
					version = reader.ReadToEnd().Trim('\n');
			}
			catch (Exception) { }
			return version;
		}

		/// <summary>
		/// Windows uses a folder under the user's Documents; other platforms use the save-game
		/// directory.
		/// </summary>
		private string GetFolderInMyDocuments()
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Calrinia Creative\\RCRU");
			}
			return SaveGame.SavesDirectory;
		}

		/// <summary>
		/// Gives year, month, day, hour, minute and second as fixed-width digits, then the
		/// millisecond padded to four digits (7 becomes 0007), a space and the process id padded to
		/// at least four. Names therefore sort by time, and two processes starting in the same
		/// millisecond still differ.
		/// </summary>
		private string GetUniqueSortableTimestamp()
		{
			var now = DateTime.UtcNow;
			var id = Process.GetCurrentProcess().Id; // in case two processes race in starting, don't name them the same
			var time = string.Format("{0:D2}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D4} {7:D4}",
				now.Year, now.Month, now.Day,
				now.Hour, now.Minute, now.Second, now.Millisecond, id);
			return time;
		}

		/// <summary>
		/// Rate-limited with its own timestamp, apart from comparative dumps. The timestamp is
		/// updated before writing, so a failed write still uses up the waiting period.
		/// </summary>
		public void ExportSimpleDesyncFrame(byte[] localSnapshot)
		{
			var now = DateTime.UtcNow;
			if (now < lastSimpleDesyncWritten + timeBetweenDesyncWrites)
			{
				Log.Current.Info("Skipping writing Simple Desync (too soon since last write)");
				return;
			}
			lastSimpleDesyncWritten = now;

			var directory = GetFolderInMyDocuments();
			var filename = Path.Combine(directory, desyncSimpleFilename + GetUniqueSortableTimestamp() + ".bin");
			try
			{
				Directory.CreateDirectory(directory);
				using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
				{
					writer.WriteLoopWithComment(localSnapshot, this.definitionHash, "Desync Simple");
				}
			}
			catch
			{
				Log.Current.Info("Error writing Simple Desync Dump to \"" + filename + "\"");
				return;
			}
			Log.Current.Info("Wrote Simple Desync Dump to \"" + filename + "\"");
		}

		/// <summary>
		/// Writes a dump holding the ASCII "desync ", the git hash, a space and a zero byte, then
		/// the four definition hash parts, then length-prefixed last-good, local and remote
		/// snapshots. A null last-good snapshot is written as length 0 with no bytes. Upload is
		/// tried only after a successful write.
		/// </summary>
		public void ExportComparativeDesyncDump(byte[] lastGoodSnapshot, byte[] localSnapshot, byte[] remoteSnapshot)
		{
			var now = DateTime.UtcNow;
			if (now < lastComparativeDesyncWritten + timeBetweenDesyncWrites)
			{
				Log.Current.Info("Skipping writing Comparative Desync (too soon since last write)");
				return;
			}
			lastComparativeDesyncWritten = now;

			var directory = GetFolderInMyDocuments();
			var filename = Path.Combine(directory, desyncComparativeFilename + GetUniqueSortableTimestamp() + ".bin");
			try
			{
				Directory.CreateDirectory(directory);
				using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
				{
					writer.Write((byte)'d');
					writer.Write((byte)'e');
					writer.Write((byte)'s');
					writer.Write((byte)'y');
					writer.Write((byte)'n');
					writer.Write((byte)'c');
					writer.Write((byte)' ');
					writer.Write(Encoding.ASCII.GetBytes(gitHash));
					writer.Write((byte)' ');
					writer.Write((byte)0);
					writer.Write(definitionHash.v1);
					writer.Write(definitionHash.v2);
					writer.Write(definitionHash.v3);
					writer.Write(definitionHash.v4);
					if (lastGoodSnapshot == null)
						writer.Write(0);
					else
					{
						writer.Write(lastGoodSnapshot.Length);
						writer.Write(lastGoodSnapshot);
					}
					writer.Write(localSnapshot.Length);
					writer.Write(localSnapshot);
					writer.Write(remoteSnapshot.Length);
					writer.Write(remoteSnapshot);
				}
			}
			catch
			{
				Log.Current.Info("Error writing Comparative Desync Dump to \"" + filename + "\"");
				return;
			}
			Log.Current.Info("Wrote Comparative Desync Dump to \"" + filename + "\"");

			MaybeSendDesyncDumps(filename);
		}

		/// <summary>
		/// Uploads only when Steam is available, on a thread-pool thread so the game does not wait
		/// on the request. The file is packed as a gzip-compressed tar holding one entry, and any
		/// error is ignored.
		/// </summary>
		private static void MaybeSendDesyncDumps(String path)
		{
			if (SteamIntegration.Available)
			{
				ThreadPool.QueueUserWorkItem(state =>
				{
					try
					{
						var ms = new MemoryStream();
						// leaveOpen keeps the memory stream usable after the gzip stream is
						// disposed; disposing flushes the last compressed block, so ms.ToArray
						// holds the complete archive.
						using (var data = new GZipStream(ms, CompressionMode.Compress, leaveOpen: true))
						using (var dump = new TarWriter(data, true))
						{
							var filedata = File.ReadAllBytes(path);
							dump.AddFile(Path.GetFileName(path), filedata);
						}
						var api = new WebClient { BaseAddress = "http://desync-reports.example/api/" };
						api.UploadData("Desync/UploadFile", "POST", ms.ToArray());
					}
					catch { }
					return;
				});
			}
		}

		/// <summary>
		/// Resets game state, replaces every screen with a title screen already in its finished
		/// transition, and flags the exit for later code.
		/// </summary>
		public void ExitToTitle()
		{
			Reset();

			screenManager.RemoveAllScreens();
			var titleScreen = new TitleScreen(uiContext, localUpdateContext, this, TitleScreen.TitleState.Title);
			titleScreen.SetToTitleTransitioned();
			screenManager.AddScreen(titleScreen, null);
			didJustExitGame = true;
		}

		// Replaces all screens with a network error screen
		public void NetworkPanic(string categorySymbol, string errorMessageSymbol, params object[] args)
		{
			// Formats the localized category and message, with args, onto two lines; the message
			// symbol and args are also written to the network log if a network exists.
			network?.Log("Network Panic: " + errorMessageSymbol + ": " + string.Join(", ", args));
			var language = uiContext.localSettings.language;
			var category = definitions.GetSingleString(categorySymbol, language);
			var errorMessage = string.Format(definitions.GetSingleString(errorMessageSymbol, language), args);
			NetworkPanicScreen(string.Format("{0}\n{1}", category, errorMessage));
		}
		public void NetworkPanic(string errorMessageSymbol)
		{
			network?.Log("Network Panic: " + errorMessageSymbol);
			var language = uiContext.localSettings.language;
			// Falls back to the raw symbol when no localized string is found.
			var errorMessage = definitions.GetSingleString(errorMessageSymbol, language) ?? errorMessageSymbol;
			NetworkPanicScreen(errorMessage);
		}
		/// <summary>
		/// Resets the game before replacing every screen with the error screen.
		/// </summary>
		private void NetworkPanicScreen(string localizedErrorMessage)
		{
			Reset();

			screenManager.RemoveAllScreens();
			LocalScreen screen = new NetworkPanicScreen(uiContext, this, localizedErrorMessage);
			screenManager.AddScreen(screen, null);
		}
	}
}
