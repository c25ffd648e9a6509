/*
 * Resets the game to a fresh offline state, handles local players dropping in and out on menu
 * levels, and runs lobby matchmaking on two backends, Galaxy and Steam. Each backend is polled
 * once per frame by its LobbyUpdate method. Leave requests are only queued as flags and carried
 * out on the next poll, and SDK callbacks update the lobby id and pending flags. Hosts and joining
 * clients swap binary lobby messages: Galaxy messages are base64 text, Steam messages raw bytes.
 * The messages carry endpoint pairs for hole punching and a host-issued token; once a client has
 * the token it connects through network and tries every endpoint it has collected. Join progress
 * is counted in frames: a single punch-again request goes out at frame 480, and the client panics
 * after frame 1200.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using NetworkState;
using fwd.p2p;
using fwd.rollback;

using RCRU.Engine;
using RCRU.Engine.LevelBehaviours;
using RCRU.Engine.UI;

using NetCommon;
using RCRU.Engine.GameModes;
using RCRU.Engine.LocalData;
using RCRU.Engine.Unlocks;
using RCRU.Engine.UI.Huds;

using RCRU.Render;
using RCRU.Render.Effects;
using RCRU.Render.View;

using Pixel3D;
using Pixel3D.Audio;
using Pixel3D.Engine;
using Pixel3D.Input;
using Pixel3D.Serialization;

using Steamworks; // Obnoxious, but needed as we're using implicit conversion
using Galaxy.Api;

namespace RCRU
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class RCRUGame : Microsoft.Xna.Framework.Game, fwd.rollback.IAcceptsDesyncDumps
    {
		/// <summary>
		/// Disconnects any network game, drops the rollback driver and queues leaves on both
		/// backends, then builds a fresh game state from a new save. The state's flags are copied
		/// from this instance and from the local settings.
		/// </summary>
		public void Reset()
		{
            if (IsNetworkGame)
            {
                network.Disconnect(null);
            }
            rollbackDriver = null;

			// Both calls only set queue flags, so the actual lobby leave happens later, in
			// Galaxy_LobbyUpdate and Steam_LobbyUpdate.
			Steam_LeaveLobby();
			Galaxy_LeaveLobby();

            var gameState = new RCRUGameState(SaveGame.NewGame(definitions, Common.Language.en, beta, exclusiveKunioRiki), definitions);
			gameState.beta = this.beta;
			gameState.exclusiveWeapons = this.exclusiveWeapons;
			gameState.exclusiveKunioRiki = this.exclusiveKunioRiki;
			gameState.exclusiveOst = this.exclusiveOst;
			gameState.language = this.uiContext.localSettings.language;
			gameState.friendlyFire = this.uiContext.localSettings.friendlyFire;
			gameState.fixedDifficulty = this.fixedDifficulty;
			// This flag is forced off rather than copied from the current state.
			gameState.devKeyShowDamage = false;
			
			// reset local settings
			this.localSettings.currentSave = null;
			
			// reset other stuff
			this.gameStateManager.ReplaceGameState(gameState);
			// The context is refilled after ReplaceGameState so it refers to the new state rather
			// than the discarded one. Both input states are empty and the playable character is
			// marked unplayable.
			this.localUpdateContext.FillLocalUpdateContext(this.gameStateManager.GameState, default(MultiInputState), default(MultiInputState), playableCharacterUnplayable: true);
			this.localUpdateContext.LocalSetAsCurrentLevel(definitions.VeryBoringLevel);
		}

        /// <summary>
        /// Formats "&lt;name&gt; &lt;left-the-game text&gt;". The name falls back to the localised
        /// unknown-player string when there is no network, no local peer info, or a null player
        /// name.
        /// </summary>
        private string LocalisedLeftTheGameReason
        {
            get
            {
                string name = null;
                if (network != null && network.LocalPeerInfo != null) name = network.LocalPeerInfo.PlayerName;
                name = name ?? definitions.GetSingleString(Symbols.UnknownPlayer, localSettings.language);
                string message = definitions.GetSingleString(Symbols.LeftTheGame, localSettings.language);

                return string.Format("{0} {1}", name, message);
            }
        }

        /// <summary>
        /// Runs only on menu levels that support drop-ins. It checks the drop-in state of each of
        /// the four slots, applies any pending leave or join, and sets the slot back to None once
        /// it is handled.
        /// </summary>
        private void UpdateDropIns()
        {
            MenuLevel level = GameState.currentLevelBehaviour as MenuLevel; if (level == null) return;
            if (!level.SupportsDropIns) return;

            // The list is indexed by slot, and existingPlayers[i] is null for a slot with no
            // active player. The join branch relies on this.
            var existingPlayers = this.GameState.GetAllPlayers(onlyActivePlayers: true);

            for (int i = 0; i < 4; i++)
            {
                switch (level.dropInStates[i])
                {
                    case DropInState.ReadyToDrop: // remove:
                        // With one active player or fewer, the removal and PlayerDidLeave are
                        // skipped. The negative sound still plays and the request is still
                        // cleared, so the last player cannot drop out.
                        if (existingPlayers.Count > 1) gameStateManager.LocalRemovePlayer(i);
                        uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                        level.dropInStates[i] = DropInState.None;
                        if (existingPlayers.Count > 1) level.PlayerDidLeave(gameStateManager.updateContext, i);
                        break;

                    case DropInState.ReadyToJoin: // add
                        // A join needs a loaded save and an empty slot. Otherwise the state stays
                        // ReadyToJoin and is retried on the next call.
                        if (localSettings.currentSave != null && existingPlayers[i] == null)
                        {
                            UnlockCollection collection = localSettings.currentSave.unlocks;

                            uiContext.audioPlayer.PlayCueGlobal(CueName.NavSelectSound);

                            // The character pool is restricted by story progress: Act 0 counts as
                            // pre-Act-3, and a won-and-reset story counts as pre-loop post-out. A
                            // random character is then picked from the save's unlocks within that
                            // mask.
                            ulong mask = UnlockCollection.GetMaskFor(isStaffMode: false, isPreAct3 : this.GameState.storyProgress.Act == 0, isPreLoopPostOut: this.GameState.storyProgress.wonAndResetStory, hasExclusiveKunioRiki: collection.HasExclusiveKunioAndRiki);
                            ulong character = collection.GetRandomAvailable(random, mask);
                            SelectedCharacter selectedCharacter = new SelectedCharacter(character);
                            // Slot i is cleared before the add, so the new player goes into an
                            // empty slot whatever it held before.
                            gameStateManager.LocalRemovePlayer(i);
                            gameStateManager.LocalAddPlayer(i, collection, selectedCharacter.characterType, (int)selectedCharacter.skinIndex);
                            level.dropInStates[i] = DropInState.None;

                            // fix up the round-mode restrictions under the hood :/
                            if (level.gameMenu != null)
                            {
                                // The player count has changed, so the setup menu is forced to
                                // re-validate the selected level against the round-mode rules.
                                var setupMenu = level.gameMenu.host as GameSetupMenu;
                                if (setupMenu != null) setupMenu.EnsureLevelIsCorrect(gameStateManager.updateContext, force: true);
                            }
                        }
                        break;
                }
            }
        }

		#region Galaxy Implementation
		
		/// <summary>
		/// True when Galaxy is ready and a lobby is held, being created, or being joined.
		/// Galaxy_StartLobby and Galaxy_JoinLobby use it to refuse a second request.
		/// </summary>
		public bool Galaxy_IsLobbyActiveOrPending
		{
			get
			{
				return GalaxyIntegration.Ready && (galaxy_lobbyId != null || galaxy_createLobbyExpected || galaxy_joinLobbyExpected != null);
			}
		}
		
		/// <summary>
		/// Pumps Galaxy each frame and registers callbacks the first time it is online. It then
		/// carries out any queued leave, and after that either tracks a client join in progress or
		/// checks that a held lobby still has a live network session.
		/// </summary>
		private void Galaxy_LobbyUpdate()
		{
			if (!GalaxyIntegration.InUse) return;
			
			GalaxyIntegration.Update();
			if (!GalaxyIntegration.Online) return;
			// Callbacks are registered only once Galaxy is online. Galaxy_InitCallbacks sets the
			// flag itself, so registration happens once.
			if (!galaxy_initializedCallbacks) Galaxy_InitCallbacks();
			
			// Clearing every pending field makes Galaxy_IsLobbyActiveOrPending false, so a new
			// lobby can be created or joined afterwards.
			if (galaxy_queueLeaveLobby)
			{
				galaxy_queueLeaveLobby = false;

				if (network != null) network.Log("Leaving lobby (currently " + galaxy_lobbyId + ")");
				if (galaxy_lobbyId != null) GalaxyInstance.Matchmaking().LeaveLobby(galaxy_lobbyId);
				
				galaxy_lobbyId = null;
				galaxy_joinPending = false;
				galaxy_createLobbyExpected = false;
				galaxy_joinLobbyExpected = null;
			}
			
			// Galaxy_OnLobbyJoin sets galaxy_joinPending after the version checks pass; it is
			// cleared once the application connects.
			if (galaxy_joinPending)
			{
				if (network != null && network.IsApplicationConnected)
				{
					galaxy_joinPending = false; // done!
				}
				else
				{
					// At exactly frame 480 (480/60 = 8 s at 60 fps) one punch-again request is
					// sent. A fresh external endpoint is also requested, and its discovery
					// rebroadcasts our endpoints. Past frame 1200 (20 s) the join is abandoned
					// with a panic.
					galaxy_joinFrames++;
					
					if (galaxy_joinFrames == 480) // 480 frames ~= 8 seconds
					{
						// ask host to send us some more endpoints
						const byte message_punchAgainRequest = 3;

						// Like every Galaxy lobby message, the one-byte payload is base64-encoded,
						// and the length passed is the length of the encoded string.
						string encodedMessage = Convert.ToBase64String( new []{ message_punchAgainRequest } );
						GalaxyInstance.Matchmaking().SendLobbyMessage(galaxy_lobbyId, encodedMessage, (uint)encodedMessage.Length);

						network.RequestExternalEndpoint();
					}
					else if (galaxy_joinFrames > 1200) // 20 seconds
					{
						NetworkPanic(Engine.Symbols.NetworkPanic_TimedOutConnectingToGame);
					}
				}
			}
			else
			{
				// After joining, a lobby is kept only while the network session is active.
				// Galaxy_UpdateGameData then republishes discovery data, but only when this client
				// owns the lobby.
				if (galaxy_lobbyId != null)
				{
					if (!network.IsActive)
					{
						NetworkPanic(Engine.Symbols.NetworkPanic_LostConnectionToGame);
					}
					else
					{
						Galaxy_UpdateGameData();
					}
				}
				else
				{
					// An active side-channel-auth game with no lobby means the lobby was lost. The
					// only exception is a server still waiting for its create callback.
					if (network != null && network.IsActive && network.GameInfo != null && network.GameInfo.SideChannelAuth)
					{
						if (!network.IsServer || !galaxy_createLobbyExpected)
						{
							NetworkPanic(Engine.Symbols.NetworkPanic_LostConnectionToLobby);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Called with the result of external endpoint discovery, which is null on failure. Inside
		/// a lobby it sends a packet with a type byte, then for the external and then the internal
		/// endpoint: address length, address bytes, and a two-byte port. For IPv4 that is
		/// 1+1+4+2+1+4+2 = 15 bytes, or 20 base64 characters.
		/// </summary>
		private void Galaxy_ExternalEndpointDiscovered(IPEndPoint externalEndpoint)
		{
			if(!GalaxyIntegration.Ready) return;
			
			if (externalEndpoint == null)
			{
				network.Log("Failed to determine external endpoint.");
			}
			else
			{
				network.Log("Determined external endpoint: " + externalEndpoint);
			}
			
			// as soon as we've got our external endpoint, we need to notify the app
			if (galaxy_lobbyId != null && externalEndpoint != null)
			{
				// SEND our endpoint info
				MemoryStream message = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(message);
				
				// The receiver reads this first byte as GalaxyLobbyChatTypes, so the value chosen
				// here (host or not) decides which endpoint case handles the packet.
				bw.Write((byte)(IsGameServerForLobby ? 0 : 1)); // side channel id
				
				byte[] externalAddressBytes = externalEndpoint.Address.GetAddressBytes();
				bw.Write((byte)externalAddressBytes.Length);
				bw.Write(externalAddressBytes);
				// Written as a ushort so that ReadUInt16 in Galaxy_OnLobbyMessage reads back the
				// same two bytes.
				bw.Write((ushort)externalEndpoint.Port);
				
				var internalEndpoint = network.GetInternalEndpoint();
				
				byte[] internalAddressBytes = internalEndpoint.Address.GetAddressBytes();
				bw.Write((byte)internalAddressBytes.Length);
				bw.Write(internalAddressBytes);
				bw.Write((ushort)internalEndpoint.Port);
				
				byte[] encodedData = message.ToArray();
				string encodedMessage = Convert.ToBase64String(encodedData);
				// A lobby message goes to the whole lobby, not to a single member.
				GalaxyInstance.Matchmaking().SendLobbyMessage(galaxy_lobbyId, encodedMessage, (uint)encodedMessage.Length);
				
				network.Log("Sent endpoints: " + externalEndpoint + ", " + internalEndpoint);
			}
		}
		
		//===============================================================================================================
		#region Handle Messages
		
		private void Galaxy_InitCallbacks()
		{
			// The flag is set first so that Galaxy_LobbyUpdate calls this method only once. Each
			// listener wraps a delegate to a handler in this class.
			galaxy_initializedCallbacks = true;
	        GalaxyInstance.ListenerRegistrar().Register(7 /* AUTH_LISTENER */, new GalaxyAuthLostCallback(Galaxy_OnAuthLost));
			GalaxyInstance.ListenerRegistrar().Register(1 /* LOBBY_CREATED_LISTENER */, new GalaxyLobbyCreatedCallback(Galaxy_OnLobbyCreated));
			GalaxyInstance.ListenerRegistrar().Register(2 /* LOBBY_ENTERED_LISTENER */, new GalaxyLobbyEnteredCallback(Galaxy_OnLobbyJoin));
			GalaxyInstance.ListenerRegistrar().Register(3 /* LOBBY_LEFT_LISTENER */, new GalaxyLobbyLeftCallback(Galaxy_OnLobbyLeft));
			GalaxyInstance.ListenerRegistrar().Register(5 /* LOBBY_MEMBER_STATE_LISTENER */, new GalaxyLobbyMemberStateCallback(Galaxy_OnLobbyMemberStateChange));
			GalaxyInstance.ListenerRegistrar().Register(8 /* LOBBY_MESSAGE_LISTENER */, new GalaxyLobbyMessageCallback(Galaxy_OnLobbyMessage));
			GalaxyInstance.ListenerRegistrar().Register(1 /* LOBBY_CREATED_LISTENER */, new GalaxyLobbyCreatedCallback(Galaxy_OnLobbyCreated));
		}
		
		/// <summary>
		/// Panics only when a lobby is held or pending. The lobby fields are cleared first so that
		/// Galaxy_IsLobbyActiveOrPending is already false when NetworkPanic runs.
		/// </summary>
		private void Galaxy_OnAuthLost()
		{
			network.Log("Galaxy Auth Lost");
			
			// If in lobby abort it
			if (galaxy_lobbyId != null || galaxy_createLobbyExpected || galaxy_joinLobbyExpected != null)
			{
				// application is in lobby, need to panic it
				galaxy_lobbyId = null;
				galaxy_createLobbyExpected = false;
				galaxy_joinLobbyExpected = null;
	            NetworkPanic(Engine.Symbols.NetworkPanic_LostConnectionToGalaxy);
			}
		}

		/// <summary>
		/// Only the current lobby counts as lost. A queued leave clears galaxy_lobbyId in
		/// Galaxy_LobbyUpdate, so the later callback for that lobby no longer matches and is only
		/// logged.
		/// </summary>
		private void Galaxy_OnLobbyLeft(GalaxyID lobbyID, bool ioFailure)
		{
			network.Log("Lobby Left: " + lobbyID);
			
			// If this is our current lobby, we have lost it
			if (galaxy_lobbyId == lobbyID)
			{
				galaxy_lobbyId = null;
                NetworkPanic(Engine.Symbols.NetworkPanic_LostConnectionToLobby);
			}
			
			// else, we left the lobby already
		}
		
		///<summary>Attempts to leave the lobby we are currently in, or cancel the lobby we are currently entering.</summary>
		private void Galaxy_LeaveLobby()
		{
			if (network != null)
			{
				network.Log("Leave lobby queued (currently " + galaxy_lobbyId + ")");
			}
			
			// Only sets a flag; Galaxy_LobbyUpdate carries out the leave, and it does so only when
			// Galaxy is in use and online.
			galaxy_queueLeaveLobby = true;
		}
		
		///<summary>Creates a new lobby of the given type.</summary>
		private void Galaxy_StartLobby(LobbyType lobbyType)
		{
			if (!GalaxyIntegration.Online) return;
			if (Galaxy_IsLobbyActiveOrPending) return; // already creating or joining a lobby
			
			network.Log("Galaxy Creating lobby " + lobbyType);
			
			// The flag is set before the request so that Galaxy_OnLobbyCreated treats the callback
			// as expected. 4 is the member limit.
			galaxy_createLobbyExpected = true;
			GalaxyInstance.Matchmaking().CreateLobby(lobbyType, 4, true, LobbyTopologyType.LOBBY_TOPOLOGY_TYPE_FCM_OWNERSHIP_TRANSITION);
		}
		
		
		/// <summary>
		/// A creation callback with no pending create is only logged. On error it panics with the
		/// result text. On success it records the lobby and marks lobby data as needed;
		/// Galaxy_OnLobbyJoin writes that data when the creator enters the lobby.
		/// </summary>
		private void Galaxy_OnLobbyCreated(GalaxyID lobbyID, LobbyCreateResult result)
		{
			if (!galaxy_createLobbyExpected)
			{
				network.Log("Galaxy Lobby Created -- UNEXPECTED: " + lobbyID + ", " + result);
			}
			else
			{
				galaxy_createLobbyExpected = false;
				network.Log("Galaxy Lobby Created: " + lobbyID + ", " + result);
				
				if (result == LobbyCreateResult.LOBBY_CREATE_RESULT_ERROR)
				{
					galaxy_lobbyId = null;
					NetworkPanic(Engine.Symbols.NetworkPanic_FailedToCreateLobby, Engine.Symbols.NetworkPanic_CustomError, result.ToString());
				}
				else
				{
					galaxy_lobbyId = lobbyID;
					galaxy_needToUpdateLobbyData = true;
				}
			}
		}
		
		/// <summary>
		/// Only the host of the current lobby acts, and it ignores changes about itself by
		/// comparing its side channel id with the member id. A change without the ENTERED bit
		/// removes the member's side channel; an entry sends the member its join info.
		/// </summary>
		private void Galaxy_OnLobbyMemberStateChange(GalaxyID lobbyID, GalaxyID memberID, LobbyMemberStateChange memberStateChange)
		{
			network.Log("Galaxy Lobby Update: " + lobbyID + ", " + memberID + ", " + memberStateChange);
			if(lobbyID == galaxy_lobbyId && IsGameServerForLobby && network.LocalPeerInfo.SideChannelId != memberID.ToUint64())
			{
				if((memberStateChange & LobbyMemberStateChange.LOBBY_MEMBER_STATE_CHANGED_ENTERED)==0)
				{
					network.SideChannelRemove(memberID.ToUint64());
				}
				else
				{
					Galaxy_SendLobbyJoinInfo(memberID.ToUint64());
				}
			}
		}
		
		/// <summary>Send join info to given player</summary>
		private void Galaxy_SendLobbyJoinInfo(ulong user)
		{
			// A new external endpoint is requested, so the host's endpoints are broadcast again
			// for the newcomer. The Token packet that follows is a type byte, the 8-byte user id
			// and the 4-byte side channel id: 13 bytes, which base64-encodes to 20 characters.
			network.RequestExternalEndpoint();
			
			int sideChannelId = network.SideChannelAdd(user);
			
			MemoryStream message = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(message);
			bw.Write((byte)GalaxyLobbyChatTypes.Token);
			bw.Write(user);
			bw.Write(sideChannelId);
			

			byte[] encodedData = message.ToArray();
			string encodedMessage = Convert.ToBase64String(encodedData);
			GalaxyInstance.Matchmaking().SendLobbyMessage(galaxy_lobbyId, encodedMessage, (uint)encodedMessage.Length);

		}

		///<summary>Attempts to join the given lobby.</summary>
		internal void Galaxy_JoinLobby(GalaxyID lobbyToJoin, string playerName, byte[] playerData)
		{
			// Refused when offline or already busy. The name and data are stored for
			// ConnectToGame, which runs when this client's token arrives.
			if (!GalaxyIntegration.Online) return;
			if (Galaxy_IsLobbyActiveOrPending) return; // already creating or joining a lobby
			
			// Cleared so that Galaxy_OnLobbyJoin takes the client branch, not the host branch that
			// writes lobby data.
			galaxy_needToUpdateLobbyData = false;
			
			if (!this.IsNetworkGame)
			{
				// Outside a network game, the client is parked on the boring level while the join
				// runs.
				this.localUpdateContext.LocalSetAsCurrentLevel(this.definitions.VeryBoringLevel, null);
			}
			
			galaxy_joinPlayerName = playerName;
			galaxy_joinPlayerData = playerData;
			galaxy_joinLobbyExpected = lobbyToJoin;
			GalaxyInstance.Matchmaking().JoinLobby(lobbyToJoin);
		}

		/// <summary>
		/// Serves both roles. A creating host, marked by galaxy_needToUpdateLobbyData, writes the
		/// version, hash, name and forced game data. A client joining the expected lobby checks the
		/// result and the lobby's version and hash, then starts the timed join wait.
		/// </summary>
		private void Galaxy_OnLobbyJoin(GalaxyID lobbyID, LobbyEnterResult result)
		{
			if (galaxy_needToUpdateLobbyData)
			{
				if( lobbyID != galaxy_lobbyId)
				{
					network.Log("Galaxy Lobby Joined - Setting Data: " + lobbyID + " (WRONG LOBBY), " + result);
					return;

				}
				network.Log("Galaxy Lobby Joined - Setting Data: " + lobbyID + ", " + result);
				GalaxyInstance.Matchmaking().SetLobbyData(galaxy_lobbyId, "netver", LobbyVersionString);
				GalaxyInstance.Matchmaking().SetLobbyData(galaxy_lobbyId, "defhash", LobbyDefinitionHashString);
				
				// only update the lobby data after we've created the game (and have a name for it)
				if (network.GameInfo != null) GalaxyInstance.Matchmaking().SetLobbyData(galaxy_lobbyId, "name", network.GameInfo.Name);
				
				// Forced because the normal owner check and change check would otherwise block the
				// first publish.
				Galaxy_UpdateGameData(true);
				
				galaxy_needToUpdateLobbyData = false; // done
			}
			else if (galaxy_joinLobbyExpected == null || galaxy_joinLobbyExpected != lobbyID)
			{
				network.Log("Galaxy Lobby Joined -- UNEXPECTED: " + lobbyID + ", " + result);
			}
			else
			{
				galaxy_joinLobbyExpected = null;
				
				network.Log("Galaxy Lobby Joined: " + lobbyID + ", " + result);
				// Any non-zero enter result counts as failure, as does an invalid id.
				if (!lobbyID.IsValid() || result > 0)
				{
					// failed
					NetworkPanic(Engine.Symbols.NetworkPanic_FailedToJoinLobby, Engine.Symbols.NetworkPanic_CustomError, result.ToString());
				}
				else
				{
					// These keys are the ones a creating host writes in the branch above. A
					// mismatch in either one panics before any network connection is attempted.
					if (GalaxyInstance.Matchmaking().GetLobbyData(lobbyID, "netver") != LobbyVersionString)
					{
						NetworkPanic(Engine.Symbols.NetworkPanic_FailedToJoinLobby, Engine.Symbols.NetworkPanic_WrongNetworkVersion);
					}
					else if (GalaxyInstance.Matchmaking().GetLobbyData(lobbyID, "defhash") != LobbyDefinitionHashString)
					{
						NetworkPanic(Engine.Symbols.NetworkPanic_FailedToJoinLobby, Engine.Symbols.NetworkPanic_WrongDefinitionHash);
					}
					else
					{
						this.galaxy_lobbyId = lobbyID;
						
						galaxy_joinPending = true;
						galaxy_joinFrames = 0;
						
						// The endpoint set is reused between joins and cleared so old endpoints
						// are not tried. A token of 0 means none has arrived yet, which holds back
						// immediate connects in Galaxy_OnLobbyMessage.
						if (galaxy_joinEndpoints == null) galaxy_joinEndpoints = new HashSet<IPEndPoint>();
						else galaxy_joinEndpoints.Clear();
						galaxy_joinToken = 0;
						
						// The discovery result comes back through the external-endpoint handler,
						// which sends our endpoints to the lobby.
						network.RequestExternalEndpoint();
					}
				}
			}
		}
		
		/// <summary>
		/// Copies the message into a fixed buffer, cuts it at the first zero byte, base64-decodes
		/// it and reads the first byte as the message type. Any exception, such as bad base64 or a
		/// payload that is too short, is caught and logged as a bad message.
		/// </summary>
		private void Galaxy_OnLobbyMessage(GalaxyID lobbyID, GalaxyID senderID, uint messageID, uint messageLength)
		{
			if (lobbyID != galaxy_lobbyId)
			{
				network.Log("Galaxy Lobby Message: " + lobbyID + " (wrong lobby), " + senderID + ", " + messageID);
				return;
			}
			try
            
            {

                GalaxyID pSenderIdOut = new GalaxyID();
                byte[] encodedMessage = new byte[galaxy_maxMessageEncodedLength];


                GalaxyInstance.Matchmaking().GetLobbyMessage(lobbyID, messageID, ref pSenderIdOut, ref encodedMessage, (uint)encodedMessage.Length);

                // Example: a buffer holding "AQID" followed by zeros gives lastCharIndex 4. If the
                // buffer has no zero byte, all of it is decoded.
                int lastCharIndex = 0;
                for(; lastCharIndex < encodedMessage.Length; ++lastCharIndex) // we have to find the end of the string, it's padded with zero bytes
                {
                    if(encodedMessage[lastCharIndex] == 0) break;
                }
                byte[] encodedData = Convert.FromBase64String(Encoding.ASCII.GetString(encodedMessage, 0, lastCharIndex));
                
                MemoryStream reader = new MemoryStream(encodedData);
                BinaryReader br = new BinaryReader(reader);

                GalaxyLobbyChatTypes messageType = (GalaxyLobbyChatTypes)br.ReadByte();

                network.Log("Galaxy Lobby Message: " + lobbyID + ", " + senderID + ", " + messageID + ", " + messageType);

                switch (messageType)
                {
                    // Both types share the endpoint-pair layout written by
                    // Galaxy_ExternalEndpointDiscovered.
                    case GalaxyLobbyChatTypes.ConnectToEndpoint:
                    case GalaxyLobbyChatTypes.HostPunchToEndpoint:
                        {
                            // ready up an endpoint we're supposed to connect to
                            int externalAddrLength = br.ReadByte();
                            var externalAddr = new IPAddress(br.ReadBytes(externalAddrLength));
                            int externalPort = br.ReadUInt16();
                            IPEndPoint externalEndpoint = new IPEndPoint(externalAddr, externalPort);

                            int internalAddrLength = br.ReadByte();
                            var internalAddr = new IPAddress(br.ReadBytes(internalAddrLength));
                            int internalPort = br.ReadUInt16();
                            IPEndPoint internalEndpoint = new IPEndPoint(internalAddr, internalPort);

                            if (galaxy_joinPending && messageType == GalaxyLobbyChatTypes.ConnectToEndpoint)
                            {
                                // HashSet.Add returns false for an endpoint already stored, so
                                // only new endpoints get a connection attempt.
                                bool isNew1 = galaxy_joinEndpoints.Add(externalEndpoint);
                                bool isNew2 = galaxy_joinEndpoints.Add(internalEndpoint);

                                network.Log("While joining, recieved endpoints: " + externalEndpoint + ", " + internalEndpoint);

                                // should be 2 (probably, local IPs could mix up, but that doesn't matter)
                                bool wantPunchAgain = (galaxy_joinEndpoints.Count + 2) > galaxy_maxJoinEndpoints; // we're about to go over the limit
                                if (wantPunchAgain)
                                {
                                    network.Log("Too many endpoints!");
                                }
                                else if (galaxy_joinToken != 0)
                                {
                                    // blast the new endpoints!
                                    if (isNew1) network.SideChannelTryVerifyAndConnect(externalEndpoint);
                                    if (isNew2) network.SideChannelTryVerifyAndConnect(internalEndpoint);
                                }
                            }
                            else if (IsGameServerForLobby && messageType == GalaxyLobbyChatTypes.HostPunchToEndpoint)
                            {
                                // connect to these endpoints
                                network.Log("While host, recieved endpoints: " + externalEndpoint + ", " + internalEndpoint);

                                // The host sends punch traffic toward both of the joining client's
                                // endpoints.
                                network.GenericPunch(externalEndpoint);
                                network.GenericPunch(internalEndpoint);
                            }
                        }
                        break;

                    case GalaxyLobbyChatTypes.Token:
                        // client app recieves from host, and if it is directed at our galaxy id, uses it to connect to the game.
                        if (galaxy_joinPending)
                        {
                            // The payload matches Galaxy_SendLobbyJoinInfo: user id, then token.
                            // Every member receives it, so only the copy addressed to our own
                            // Galaxy id is used.
                            ulong userID = br.ReadUInt64();
                            int token = br.ReadInt32();
                            ulong localID = GalaxyInstance.User().GetGalaxyID().ToUint64();
                            if (userID == localID)
                            {
                                // got it!
                                network.Log("Received token: " + userID + ", " + token);

                                // Repeat tokens are ignored once connected. Otherwise any active
                                // session is dropped first, then the game connects with a new
                                // rollback driver, the stored name and data, our id and the token,
                                // and tries every endpoint collected so far.
                                if (!network.IsApplicationConnected)
                                {
                                    galaxy_joinToken = token;

                                    if (network.IsActive) network.Disconnect(null);

                                    network.ConnectToGame(this.CreateRollbackDriverAndGame(true), galaxy_joinPlayerName, galaxy_joinPlayerData, null, localID, token);

                                    foreach (IPEndPoint ep in galaxy_joinEndpoints)
                                    {
                                        network.SideChannelTryVerifyAndConnect(ep);
                                    }
                                }
                            }
                        }
                        break;
                        
                    case GalaxyLobbyChatTypes.ResendRequest:
                        
                        if (IsGameServerForLobby)
                        {
                            // The host answers by sending join info to the sender again, which
                            // also calls SideChannelAdd again.
                            Galaxy_SendLobbyJoinInfo(pSenderIdOut.ToUint64());
                        }
                        break;

                    default:
                        network.Log("Unknown message (" + messageType + ") from " + pSenderIdOut);
                        break;
                }
			}
			catch
			{
				network.Log("Galaxy Lobby Message: " + lobbyID + ", " + senderID + ", " + messageID + ", [BAD MESSAGE]");
			}
		}
		
		
		
		#endregion
		//===============================================================================================================
		
		private void Galaxy_UpdateGameData(bool force = false)
		{
			// An unforced call publishes only when a lobby is held and this client owns it. The
			// forced call from Galaxy_OnLobbyJoin skips both checks.
			if (!force)
			{
				if (galaxy_lobbyId == null) return;
				if (GalaxyInstance.Matchmaking().GetLobbyOwner(galaxy_lobbyId) != GalaxyInstance.User().GetGalaxyID()) return;
			}
			
			// Two 11-byte buffers are used. The current discovery data is written into the working
			// buffer and compared byte by byte with the last published one; identical data skips
			// SetLobbyData.
			if (galaxy_gameDataWorking == null) galaxy_gameDataWorking = new byte[11];
			if (galaxy_gameDataPrevious == null) galaxy_gameDataPrevious = new byte[11];
			
			// fill the data in
			DiscoveryData.Write(galaxy_gameDataWorking, this.GameState);
			
			if (!force)
			{
				// if there's no change, just stop.
				bool noChange = true;
				for (int i = 0; i < galaxy_gameDataWorking.Length; i++)
				{
					if (galaxy_gameDataWorking[i] != galaxy_gameDataPrevious[i])
					{
						noChange = false;
						break;
					}
				}

				if (noChange) return;
			}
			
			GalaxyInstance.Matchmaking().SetLobbyData(galaxy_lobbyId, "data", Convert.ToBase64String(galaxy_gameDataWorking));
			
			// swap previous to working
			byte[] temp = galaxy_gameDataPrevious;
			galaxy_gameDataPrevious = galaxy_gameDataWorking;
			galaxy_gameDataWorking = temp;
		}

		#endregion


		public bool Steam_IsLobbyActiveOrPending
		{
			get
			{
				// A pending create or join is detected from active call results rather than from
				// flags, so Steam_InitCallbacks must have run before this is read.
				return SteamIntegration.Available && (steam_lobbyId != CSteamID.Nil || steam_onLobbyCreatedCallResult.IsActive() || steam_onLobbyJoinCallResult.IsActive());
			}
		}

		/// <summary>
		/// Mirrors Galaxy_LobbyUpdate, but runs Steam callbacks here. A queued leave also cancels
		/// any outstanding create or join call result, so neither counts as pending afterwards.
		/// </summary>
		private void Steam_LobbyUpdate()
		{
			if (!SteamIntegration.Available) return;
			
			SteamAPI.RunCallbacks();
			
			if (steam_queueLeaveLobby)
			{
				steam_queueLeaveLobby = false;

				if (network != null) network.Log("Leaving lobby (currently " + steam_lobbyId + ")");
				SteamMatchmaking.LeaveLobby(steam_lobbyId);
				
				steam_lobbyId = CSteamID.Nil;
				steam_joinPending = false;
				steam_onLobbyCreatedCallResult.Cancel();
				steam_onLobbyJoinCallResult.Cancel();
			}
			
			if (steam_joinPending)
			{
				if (network != null && network.IsApplicationConnected)
				{
					steam_joinPending = false; // done!
				}
				else
				{
					steam_joinFrames++;
					
					if (steam_joinFrames == 480) // 480 frames ~= 8 seconds
					{
						// ask host to send us some more endpoints
						const byte message_punchAgainRequest = 3;
						// Steam lobby messages are raw bytes, so the request is sent as a single
						// byte with no encoding.
						SteamMatchmaking.SendLobbyChatMsg(steam_lobbyId, new []{ message_punchAgainRequest }, 1);
						
						network.RequestExternalEndpoint();
					}
					else if (steam_joinFrames > 1200) // 20 seconds
					{
						NetworkPanic(Engine.Symbols.NetworkPanic_TimedOutConnectingToGame);
					}
				}
			}
			else
			{
				if (steam_lobbyId != CSteamID.Nil)
				{
					if (!network.IsActive)
					{
						NetworkPanic(Engine.Symbols.NetworkPanic_LostConnectionToGame);
					}
					else
					{
						Steam_UpdateGameData();
					}
				}
				else
				{
					if (network != null && network.IsActive && network.GameInfo != null && network.GameInfo.SideChannelAuth)
					{
						// A server whose create call result is still active is exempt, matching
						// the Galaxy check on galaxy_createLobbyExpected.
						if (!network.IsServer || !steam_onLobbyCreatedCallResult.IsActive())
						{
							NetworkPanic(Engine.Symbols.NetworkPanic_LostConnectionToLobby);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same packet layout as the Galaxy version, sent as raw bytes: 15 bytes for two IPv4
		/// endpoints.
		/// </summary>
		private void Steam_ExternalEndpointDiscovered(IPEndPoint externalEndpoint)
		{
			if(!SteamIntegration.Available) return;
			
			if (externalEndpoint == null)
			{
				network.Log("Failed to determine external endpoint.");
			}
			else
			{
				network.Log("Determined external endpoint: " + externalEndpoint);
			}
			
			// as soon as we've got our external endpoint, we need to notify the app
			if (steam_lobbyId != CSteamID.Nil && externalEndpoint != null)
			{
				// SEND our endpoint info
				MemoryStream message = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(message);
				
				bw.Write((byte)(IsGameServerForLobby ? 0 : 1)); // side channel id
				
				byte[] externalAddressBytes = externalEndpoint.Address.GetAddressBytes();
				bw.Write((byte)externalAddressBytes.Length);
				bw.Write(externalAddressBytes);
				bw.Write((ushort)externalEndpoint.Port);
				
				var internalEndpoint = network.GetInternalEndpoint();
				
				byte[] internalAddressBytes = internalEndpoint.Address.GetAddressBytes();
				bw.Write((byte)internalAddressBytes.Length);
				bw.Write(internalAddressBytes);
				bw.Write((ushort)internalEndpoint.Port);
				
				byte[] encodedData = message.ToArray();
				
				SteamMatchmaking.SendLobbyChatMsg(steam_lobbyId, encodedData, encodedData.Length);
				
				network.Log("Sent endpoints: " + externalEndpoint + ", " + internalEndpoint);
			}
		}

		//===============================================================================================================
		#region Steam Implementation

		//=============================================
		//Steam Networking Code

		private void Steam_InitCallbacks()
		{
			if (!SteamIntegration.Available) return;
			
			// The call results are created once and bound per request with Set. Steam_StartLobby
			// and Steam_IsLobbyActiveOrPending use them, so this must run before either.
			steam_onLobbyCreatedCallResult = CallResult<LobbyCreated_t>.Create(Steam_OnLobbyCreated);
			steam_onLobbyJoinCallResult = CallResult<LobbyEnter_t>.Create(Steam_OnLobbyJoin);
			steam_lobbyKickedCallback = Callback<LobbyKicked_t>.Create(Steam_OnLobbyKicked);
			steam_onLobbyChatUpdateCallback = Callback<LobbyChatUpdate_t>.Create(Steam_OnLobbyChatUpdate);
			steam_onLobbyChatMsgCallback = Callback<LobbyChatMsg_t>.Create(Steam_OnLobbyChatMsg);
		}

		private void Steam_OnLobbyKicked(LobbyKicked_t pCallback)
		{
			// Only a kick from the current lobby panics, and the lobby id is cleared first. A
			// non-zero disconnect flag is reported as losing Steam; anything else is reported as a
			// kick.
			CSteamID lobby = new CSteamID(pCallback.m_ulSteamIDLobby);
			network.Log("Lobby Kicked: " + lobby + ", " + pCallback.m_ulSteamIDAdmin + ", " + pCallback.m_bKickedDueToDisconnect);
			
			// We were kicked from the lobby (out of a game).  We're probably the host and someone has decided to kick us to end the game.
			if (steam_lobbyId == lobby)
			{
				steam_lobbyId = CSteamID.Nil;

				if (pCallback.m_bKickedDueToDisconnect != 0)
				{
                    NetworkPanic(Engine.Symbols.NetworkPanic_LostConnectionToSteam);
				}
				else
				{
                    NetworkPanic(Engine.Symbols.NetworkPanic_Kicked);
				}
			}
		}
		
		///<summary>Attempts to leave the lobby we are currently in, or cancel the lobby we are currently entering.</summary>
		private void Steam_LeaveLobby()
		{
			if (network != null)
			{
				network.Log("Leave lobby queued (currently " + steam_lobbyId + ")");
			}
			
			// Only sets a flag; Steam_LobbyUpdate leaves the lobby and cancels pending calls on
			// its next run.
			steam_queueLeaveLobby = true;
		}
		
		///<summary>Creates a new lobby of the given type.</summary>
		private void Steam_StartLobby(ELobbyType lobbyType)
		{
			if (!SteamIntegration.Available) return;
			if (Steam_IsLobbyActiveOrPending) return; // already creating or joining a lobby
			
			network.Log("Steam Creating lobby " + lobbyType);
			
			// Binding the returned handle routes completion to Steam_OnLobbyCreated and keeps the
			// call result active until then, which Steam_IsLobbyActiveOrPending and
			// Steam_LobbyUpdate check. 4 is the member limit.
			SteamAPICall_t apiCall = SteamMatchmaking.CreateLobby(lobbyType, 4);
			steam_onLobbyCreatedCallResult.Set(apiCall);
		}
		#endregion
		//===============================================================================================================
    }
}
