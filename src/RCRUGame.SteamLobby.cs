/*
 * Runs Steam lobby matchmaking for network play, and holds the Win32 interop declarations, Galaxy
 * listener adapters and static tables used elsewhere in the game. The host creates a lobby and
 * stamps it with the network version, the definition hash and a name. While it stays owner, it
 * republishes the encoded game state whenever that changes. When a member enters, the host
 * allocates a side-channel token and broadcasts it in lobby chat. A joiner checks the version and
 * hash, collects endpoints from chat, and starts its connection once its own token arrives, then
 * dials every endpoint it has gathered. Join progress lives in the shared steam_join* fields,
 * which Steam_OnLobbyJoin resets before any chat is handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Pixel3D;
using PNCL;
using RCRU.Engine;
using RCRU.Engine.UI;
using RCRU.Screens;

using fwd.p2p;
using fwd.rollback;

using RCRU.Engine.Components;

using NLog;
using RCRU.Engine.Level;
using System.Net;
using Pixel3D.Audio;
using RCRU.Engine.LocalData;

using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

using Steamworks;
using Galaxy.Api;

namespace RCRU
{
    public partial class RCRUGame : Game, fwd.rollback.IAcceptsDesyncDumps
    {
        #region Limited User Input

        /// <summary>
        /// Declarations for calling user32 and Imm32 window functions, with the message, key and
        /// style constants and the structs those functions take.
        /// </summary>
        private static class Win32
        {
            #region Delegates

            /// <summary>
            /// Has the window-procedure signature, so a managed method can be handed to native code
            /// where a window procedure is expected.
            /// </summary>
            public delegate IntPtr WndProcDelegate(IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

            #endregion

            #region Constants

            /// <summary>
            /// Negative indexes pick a window field for GetWindowLong/SetWindowLong: -4 is the
            /// window procedure, -20 the extended style and -16 the style.
            /// </summary>
            public const int GWL_WNDPROC = -4;
            public const int WM_GETMINMAXINFO = 36;
            public const int GWL_EXSTYLE = -20;
            public const int GWL_STYLE = -16;

            /// <summary>
            /// Window message identifiers, compared against the msg argument a window procedure
            /// receives.
            /// </summary>
            public const int WM_IME_SETCONTEXT = 0x0281;
            public const int WM_INPUTLANGCHANGE = 0x0051;
            public const int WM_GETDLGCODE = 0x0087;
            public const int WM_KEYDOWN = 0x100;
            public const int WM_KEYUP = 0x101;
            public const int WM_CHAR = 0x102;

            /// <summary>
            /// Virtual-key codes for the navigation and editing keys, as carried in wParam of key
            /// messages.
            /// </summary>
            public const int VK_PRIOR = 0x21;

            public const int VK_NEXT = 0x22;

            public const int VK_END = 0x23;

            public const int VK_HOME = 0x24;

            public const int VK_LEFT = 0x25;

            public const int VK_UP = 0x26;

            public const int VK_RIGHT = 0x27;

            public const int VK_DOWN = 0x28;

            public const int VK_INSERT = 0x2D;

            public const int VK_DELETE = 0x2E;

            /// <summary>
            /// Returned in reply to WM_GETDLGCODE, this flag asks Windows to deliver every key to
            /// the window instead of treating some as dialog navigation.
            /// </summary>
            public const int DLGC_WANTALLKEYS = 0x0004;

            #endregion

            #region DllImports

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern Int32 SetWindowLong(IntPtr hWnd, int nIndex, Int32 dwNewLong);

            /// <summary>
            /// Passes a message on to a previously installed window procedure, so messages a
            /// replacement procedure does not handle still get default treatment.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern IntPtr CallWindowProc(
                 IntPtr lpPrevWndFunc,
                 IntPtr hWnd,
                 UInt32 Msg,
                 IntPtr wParam,
                 IntPtr lParam);

            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern UInt32 GetWindowLong(IntPtr hWnd, int nIndex);

            /// <summary>
            /// Expands a client-area rectangle in place to the outer window rectangle for the given
            /// style, extended style and menu flag.
            /// </summary>
            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool AdjustWindowRectEx(ref RECT lpRect, uint dwStyle, bool bMenu, uint dwExStyle);

            /// <summary>
            /// ImmGetContext returns the input-method context of a window; ImmAssociateContext
            /// installs a different one and returns the one it replaced, so that value is needed to
            /// restore it later.
            /// </summary>
            [DllImport("Imm32.dll")]
            public static extern IntPtr ImmGetContext(IntPtr hWnd);

            [DllImport("Imm32.dll")]
            public static extern IntPtr ImmAssociateContext(IntPtr hWnd, IntPtr hIMC);

            #endregion

            #region Struct RECT

            /// <summary>
            /// Sequential layout keeps the four fields in native RECT order so the struct can be
            /// passed by ref to AdjustWindowRectEx.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct RECT
            {
                public int left;
                public int top;
                public int right;
                public int bottom;
                public RECT(int left, int top, int right, int bottom)
                {
                    this.left = left;
                    this.top = top;
                    this.right = right;
                    this.bottom = bottom;
                }
            }

            #endregion

            #region Struct MINMAXINFO

            /// <summary>
            /// C# structs are sequential by default, so this field order is the native layout;
            /// reordering the fields would misread the data.
            /// </summary>
            public struct MINMAXINFO
            {
                public POINT ptReserved;
                public POINT ptMaxSize;
                public POINT ptMaxPosition;
                public POINT ptMinTrackSize;
                public POINT ptMaxTrackSize;
            }

            #endregion

            #region Struct POINT

            public struct POINT
            {
                public int X;
                public int Y;
            }

            #endregion
        }

        #endregion


    #region Networking

    /// <summary>
    /// Handles the create-lobby call result. An IO failure is checked first and panics before any
    /// callback field is read. A successful result stamps the lobby with the keys that joiners
    /// verify and then publishes the game data.
    /// </summary>
    private void Steam_OnLobbyCreated(LobbyCreated_t pCallback, bool bIOFailure)
    {
        if (bIOFailure)
        {
            NetworkPanic(Symbols.NetworkPanic_FailedToCreateLobby, Symbols.NetworkPanic_IoFailure);
            return;
        }

        // Stored and logged before the result check, so the log shows the returned id even when
        // creation failed.
        steam_lobbyId = (CSteamID)pCallback.m_ulSteamIDLobby;
        network.Log("Steam Lobby Created: " + steam_lobbyId + ", " + pCallback.m_eResult);

        if (pCallback.m_eResult != EResult.k_EResultOK)
        {
            NetworkPanic(Symbols.NetworkPanic_FailedToCreateLobby, Symbols.NetworkPanic_CustomError, pCallback.m_eResult);
            return;
        }

        // Steam_OnLobbyJoin compares these two values with its own strings and refuses the lobby
        // on any mismatch.
        SteamMatchmaking.SetLobbyData(steam_lobbyId, "netver", LobbyVersionString);
        SteamMatchmaking.SetLobbyData(steam_lobbyId, "defhash", LobbyDefinitionHashString);

        if (network.GameInfo != null)
        {
            SteamMatchmaking.SetLobbyData(steam_lobbyId, "name", network.GameInfo.Name);
        }

        // Forcing skips the owner check and the unchanged-data comparison, so the first publish
        // always happens.
        Steam_UpdateGameData(force: true);
    }

    /// <summary>
    /// Host-side membership tracking. It acts only when the update is for the current lobby, this
    /// instance is its game server, and the user who changed is not the host's own side-channel id.
    /// Entering sends the user a token; every other change removes that user's side channel.
    /// </summary>
    private void Steam_OnLobbyChatUpdate(LobbyChatUpdate_t pCallback)
    {
        CSteamID lobbyId = (CSteamID)pCallback.m_ulSteamIDLobby;
        ulong user = pCallback.m_ulSteamIDUserChanged;
        EChatMemberStateChange change = (EChatMemberStateChange)pCallback.m_rgfChatMemberStateChange;
        network.Log("Steam Lobby Update: " + lobbyId + ", " + user + ", " + pCallback.m_ulSteamIDMakingChange + ", " + change);

        if (lobbyId == steam_lobbyId && IsGameServerForLobby && network.LocalPeerInfo.SideChannelId != pCallback.m_ulSteamIDUserChanged)
        {
            // The state change is a bit set. Without the Entered bit (left, disconnected, kicked
            // or banned), the user's side channel is removed.
            if ((change & EChatMemberStateChange.k_EChatMemberStateChangeEntered) == 0)
            {
                network.SideChannelRemove(pCallback.m_ulSteamIDUserChanged);
            }
            else
            {
                Steam_SendLobbyJoinInfo(user);
            }
        }
    }

    /// <summary>
    /// Allocates a side-channel token for one user and broadcasts it to the whole lobby. Every
    /// member receives it, and only the member whose id matches the user field acts on it.
    /// ResendRequest handling reuses this method.
    /// </summary>
    private void Steam_SendLobbyJoinInfo(ulong user)
    {
        network.RequestExternalEndpoint();

        int token = network.SideChannelAdd(user);

        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            // Wire layout is a 1-byte type, an 8-byte user id and a 4-byte token, 13 bytes in all,
            // read back in the same order by the Token case.
            bw.Write((byte)SteamLobbyChatTypes.Token);
            bw.Write(user);
            bw.Write(token);
            byte[] m = ms.ToArray();
            SteamMatchmaking.SendLobbyChatMsg(steam_lobbyId, m, m.Length);
        }
    }

    /// <summary>
    /// Starts an asynchronous lobby join. It returns silently when Steam is unavailable or a lobby
    /// is already active or pending. The name and data are kept for ConnectToGame, which runs only
    /// once a token arrives.
    /// </summary>
    internal void Steam_JoinLobby(CSteamID lobbyToJoin, string playerName, byte[] playerData)
    {
        if (!SteamIntegration.Available)
        {
            return;
        }

        if (Steam_IsLobbyActiveOrPending)
        {
            return;
        }

        if (!IsNetworkGame)
        {
            // Outside a network game, the local level is replaced with definitions.VeryBoringLevel
            // before the join begins.
            localUpdateContext.LocalSetAsCurrentLevel(definitions.VeryBoringLevel, null);
        }

        steam_joinPlayerName = playerName;
        steam_joinPlayerData = playerData;

        SteamAPICall_t call = SteamMatchmaking.JoinLobby(lobbyToJoin);
        // The outcome is delivered later through this call result rather than returned here.
        steam_onLobbyJoinCallResult.Set(call);
    }

    /// <summary>
    /// Validates the entered lobby and resets all join state. Nothing connects yet; the connection
    /// is started by the Token chat message.
    /// </summary>
    private void Steam_OnLobbyJoin(LobbyEnter_t pCallback, bool bIOFailure)
    {
        if (bIOFailure)
        {
            NetworkPanic(Symbols.NetworkPanic_FailedToJoinLobby, Symbols.NetworkPanic_IoFailure);
            return;
        }

        CSteamID lobbyId = (CSteamID)pCallback.m_ulSteamIDLobby;
        EChatRoomEnterResponse response = (EChatRoomEnterResponse)pCallback.m_EChatRoomEnterResponse;

        network.Log("Steam Lobby Joined: " + lobbyId + ", " + response);

        // Any response above Success is an error code. For example, DoesntExist (2) exceeds
        // Success (1) and panics.
        if (lobbyId == CSteamID.Nil ||
            response > EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            NetworkPanic(Symbols.NetworkPanic_FailedToJoinLobby, Symbols.NetworkPanic_CustomError, response);
            return;
        }

        if (SteamMatchmaking.GetLobbyData(lobbyId, "netver") != LobbyVersionString)
        {
            NetworkPanic(Symbols.NetworkPanic_FailedToJoinLobby, Symbols.NetworkPanic_WrongNetworkVersion);
            return;
        }

        if (SteamMatchmaking.GetLobbyData(lobbyId, "defhash") != LobbyDefinitionHashString)
        {
            NetworkPanic(Symbols.NetworkPanic_FailedToJoinLobby, Symbols.NetworkPanic_WrongDefinitionHash);
            return;
        }

        steam_lobbyId = lobbyId;
        // From here on, endpoint and token chat messages are accepted as a joiner.
        steam_joinPending = true;
        steam_joinFrames = 0;

        // The set is reused across joins and emptied, so endpoints from an earlier lobby are never
        // dialed.
        if (steam_joinEndpoints == null)
        {
            steam_joinEndpoints = new HashSet<IPEndPoint>();
        }
        else
        {
            steam_joinEndpoints.Clear();
        }
        // Zero marks "no token yet". Endpoint messages are stored but not dialed until a token is
        // stored.
        steam_joinToken = 0;

        network.RequestExternalEndpoint();
    }

    /// <summary>
    /// Reads one lobby chat entry and dispatches on its first byte. It ignores entries from other
    /// lobbies and non-message entry types. Any exception while parsing is caught and logged as a
    /// bad message.
    /// </summary>
    private void Steam_OnLobbyChatMsg(LobbyChatMsg_t pCallback)
    {
        CSteamID lobbyId = (CSteamID)pCallback.m_ulSteamIDLobby;
        EChatEntryType chatEntryType = (EChatEntryType)pCallback.m_eChatEntryType;

        if (lobbyId != steam_lobbyId)
        {
            network.Log("Steam Lobby Message: " + lobbyId + " (wrong lobby), " + pCallback.m_ulSteamIDUser + ", " + chatEntryType + ", " + pCallback.m_iChatID);
            return;
        }

        if (chatEntryType != EChatEntryType.k_EChatEntryTypeChatMsg)
        {
            network.Log("Steam Lobby Message: " + lobbyId + ", " + pCallback.m_ulSteamIDUser + ", " + chatEntryType + " (wrong message type), " + pCallback.m_iChatID);
            return;
        }

        CSteamID senderId;
        EChatEntryType receivedEntryType;
        byte[] data = new byte[steam_maxMessageLength];

        int length = SteamMatchmaking.GetLobbyChatEntry(lobbyId, (int)pCallback.m_iChatID, out senderId, data, data.Length, out receivedEntryType);

        // Bounding the stream to the returned length makes reads past the real message throw
        // instead of returning leftover zeros.
        MemoryStream ms = new MemoryStream(data, 0, length);
        BinaryReader br = new BinaryReader(ms);

        try
        {
            SteamLobbyChatTypes messageType = (SteamLobbyChatTypes)br.ReadByte();
            network.Log("Steam Lobby Message: " + lobbyId + ", " + pCallback.m_ulSteamIDUser + ", " + chatEntryType + ", " + pCallback.m_iChatID + ", " + messageType);

            switch (messageType)
            {
            // Payload holds two endpoints, each a length byte, that many address bytes and a
            // ushort port. An IPv4 pair is 15 bytes with the type byte, and a length other than 4
            // or 16 makes IPAddress throw.
            case SteamLobbyChatTypes.ConnectToEndpoint:
            case SteamLobbyChatTypes.HostPunchToEndpoint:
                {
                    int hostLength = br.ReadByte();
                    IPAddress hostAddress = new IPAddress(br.ReadBytes(hostLength));
                    int hostPort = br.ReadUInt16();
                    IPEndPoint hostEndpoint = new IPEndPoint(hostAddress, hostPort);

                    int ipLength = br.ReadByte();
                    IPAddress ipAddress = new IPAddress(br.ReadBytes(ipLength));
                    int ipPort = br.ReadUInt16();
                    IPEndPoint ipEndpoint = new IPEndPoint(ipAddress, ipPort);

                    // A pending joiner uses only ConnectToEndpoint and the host uses only
                    // HostPunchToEndpoint; any other combination is parsed and dropped.
                    if (steam_joinPending && messageType == SteamLobbyChatTypes.ConnectToEndpoint)
                    {
                        // Add returns false for an endpoint already in the set, so repeated
                        // messages do not dial twice.
                        bool hostWasAdded = steam_joinEndpoints.Add(hostEndpoint);
                        bool ipWasAdded = steam_joinEndpoints.Add(ipEndpoint);

                        network.Log("While joining, recieved endpoints: " + hostEndpoint + ", " + ipEndpoint);

                        // Checked after both adds, so the count includes them. With a maximum of 8
                        // and 7 entries, 7 + 2 = 9 > 8 and nothing is dialed here.
                        bool invalid = steam_joinEndpoints.Count + 2 > steam_maxJoinEndpoints;

                        if (invalid)
                        {
                            network.Log("Too many endpoints!");
                        }
                        else if (steam_joinToken != 0)
                        {
                            // With a token already held, only endpoints new to the set are dialed;
                            // older ones were dialed when the token arrived.
                            if (hostWasAdded)
                            {
                                network.SideChannelTryVerifyAndConnect(hostEndpoint);
                            }

                            if (ipWasAdded)
                            {
                                network.SideChannelTryVerifyAndConnect(ipEndpoint);
                            }
                        }
                    }
                    else if (IsGameServerForLobby && messageType == SteamLobbyChatTypes.HostPunchToEndpoint)
                    {
                        network.Log("While host, recieved endpoints: " + hostEndpoint + ", " + ipEndpoint);
                        // The host sends to both endpoints the member reported.
                        network.GenericPunch(hostEndpoint);
                        network.GenericPunch(ipEndpoint);
                    }
                }
                break;

            case SteamLobbyChatTypes.Token:
                {
                    // The payload is read only while a join is pending; otherwise the message is
                    // dropped unread.
                    if (steam_joinPending)
                    {
                        ulong user = br.ReadUInt64();
                        int token = br.ReadInt32();

                        ulong myId = SteamUser.GetSteamID().m_SteamID;
                        if (user == myId)
                        {
                            network.Log("Received token: " + user + ", " + token);

                            // Once the application connection exists, a later token, for example
                            // from a resend, is ignored.
                            if (!network.IsApplicationConnected)
                            {
                                steam_joinToken = token;

                                // Any session already active is disconnected first so
                                // ConnectToGame starts from a fresh state.
                                if (network.IsActive)
                                {
                                    network.Disconnect(null);
                                }

                                network.ConnectToGame(
                                        CreateRollbackDriverAndGame(true),
                                        steam_joinPlayerName, steam_joinPlayerData,
                                        externalEP: null,
                                        joinUser: myId, joinToken: token
                                );

                                // Dials the endpoints collected before the token came; later
                                // arrivals are dialed by the ConnectToEndpoint case.
                                foreach (IPEndPoint ep in steam_joinEndpoints)
                                {
                                    network.SideChannelTryVerifyAndConnect(ep);
                                }
                            }
                        }
                    }
                }
                break;

            case SteamLobbyChatTypes.ResendRequest:
                {
                    if (IsGameServerForLobby)
                    {
                        // Uses the sender id read from the chat entry, so the requester gets a
                        // fresh token broadcast.
                        Steam_SendLobbyJoinInfo(senderId.m_SteamID);
                    }
                }
                break;

            default:
                network.Log("Unknown message (" + messageType + ") from " + senderId);
                break;
            }
        }
        catch
        {
            // Reached for truncated payloads, bad address lengths and any other parse error; the
            // message is dropped after logging.
            network.Log("Steam Lobby Message: " + lobbyId + ", " + pCallback.m_ulSteamIDUser + ", " + chatEntryType + ", " + pCallback.m_iChatID + ", [BAD MESSAGE]");
        }
    }

    /// <summary>
    /// Joins the lobby named at startup. The id must parse as a decimal ulong, so null, empty,
    /// non-numeric or overflowing text panics with BadLobbyId.
    /// </summary>
    private void Steam_ProcessStartupJoinLobby()
    {
        if (!SteamIntegration.Available)
        {
            return;
        }

        // Runs before the id is parsed, so networking is started even when the id turns out to be
        // bad.
        StartNetwork();

        ulong lobbyId;
        if (!ulong.TryParse(steam_startupJoinLobby, out lobbyId))
        {
            NetworkPanic(Symbols.NetworkPanic_FailedToJoinLobby, Symbols.NetworkPanic_BadLobbyId);
            return;
        }

        network.StopDiscovery();
        // No player data is passed for a startup join, only the saved player name.
        Steam_JoinLobby((CSteamID)lobbyId, localSettings.playerName, null);
    }

    /// <summary>
    /// Publishes the encoded game state as base64 under the lobby key "data". Unless forced, it
    /// requires a lobby, requires this user to own it, and skips publishing when the bytes match
    /// the last ones sent. Eleven bytes encode to 16 base64 characters.
    /// </summary>
    private void Steam_UpdateGameData(bool force = false)
    {
        if (!force)
        {
            if (steam_lobbyId == CSteamID.Nil)
            {
                return;
            }

            if (SteamMatchmaking.GetLobbyOwner(steam_lobbyId) != SteamUser.GetSteamID())
            {
                return;
            }
        }
        
        // Both buffers are allocated at 11 bytes because the comparison loop indexes them in step.
        if (steam_gameDataWorking == null)
        {
            steam_gameDataWorking = new byte[11];
        }
        if (steam_gameDataPrevious == null)
        {
            steam_gameDataPrevious = new byte[11];
        }

        
		RCRU.Engine.DiscoveryData.Write(steam_gameDataWorking, GameState);

        if (!force)
        {
            bool isEqual = true;
            for (int i = 0; i < steam_gameDataWorking.Length; i++)
            {
                if (steam_gameDataWorking[i] != steam_gameDataPrevious[i])
                {
                    isEqual = false;
                    break;
                }
            }

            if (isEqual)
            {
                return;
            }
        }

        // Forced calls reach this even with no lobby or when not the owner.
        SteamMatchmaking.SetLobbyData(steam_lobbyId, "data", Convert.ToBase64String(steam_gameDataWorking));

        // Swapping keeps the published bytes as the baseline and reuses the old buffer for the
        // next write, with no allocation per call.
        byte[] temp = steam_gameDataPrevious;
        steam_gameDataPrevious = steam_gameDataWorking;
        steam_gameDataWorking = temp;
    }

    #endregion

    #region Galaxy Stuf

    /// <summary>
    /// Each Galaxy listener class here forwards its callback to the delegate given to its
    /// constructor. This one passes on only auth loss.
    /// </summary>
    class GalaxyAuthLostCallback : IAuthListener
    {
        public delegate void CallbackType();

        private CallbackType callback;

        public GalaxyAuthLostCallback(CallbackType callback)
        {
            this.callback = callback;
        }

        public override void OnAuthLost()
        {
            callback();
        }

        /// <summary>
        /// Auth failure and success are ignored.
        /// </summary>
        public override void OnAuthFailure(FailureReason failureReason) { }

        public override void OnAuthSuccess() { }
    }

    /// <summary>
    /// Forwards lobby-left events with the IO failure flag unchanged.
    /// </summary>
    class GalaxyLobbyLeftCallback : ILobbyLeftListener
    {
        public delegate void CallbackType(GalaxyID lobbyID, bool ioFailure);

        private CallbackType callback;

        public GalaxyLobbyLeftCallback(CallbackType callback)
        {
            this.callback = callback;
        }

        public override void OnLobbyLeft(GalaxyID lobbyID, bool ioFailure)
        {
            callback(lobbyID, ioFailure);
        }
    }

    class GalaxyLobbyCreatedCallback : ILobbyCreatedListener
    {
        public delegate void CallbackType(GalaxyID lobbyID, LobbyCreateResult result);

        private CallbackType callback;

        public GalaxyLobbyCreatedCallback(CallbackType callback)
        {
            this.callback = callback;
        }

        public override void OnLobbyCreated(GalaxyID lobbyID, LobbyCreateResult result)
        {
            callback(lobbyID, result);
        }
    }

    class GalaxyLobbyMemberStateCallback : ILobbyMemberStateListener
    {
        public delegate void CallbackType(GalaxyID lobbyID, GalaxyID memberID, LobbyMemberStateChange memberStateChange);

        private CallbackType callback;

        public GalaxyLobbyMemberStateCallback(CallbackType callback)
        {
            this.callback = callback;
        }

        public override void OnLobbyMemberStateChanged(GalaxyID lobbyID, GalaxyID memberID, LobbyMemberStateChange memberStateChange)
        {
            callback(lobbyID, memberID, memberStateChange);
        }
    }

    class GalaxyLobbyEnteredCallback : ILobbyEnteredListener
    {
        public delegate void CallbackType(GalaxyID lobbyID, LobbyEnterResult result);

        private CallbackType callback;

        public GalaxyLobbyEnteredCallback(CallbackType callback)
        {
            this.callback = callback;
        }

        public override void OnLobbyEntered(GalaxyID lobbyID, LobbyEnterResult result)
        {
            callback(lobbyID, result);
        }
    }

    class GalaxyLobbyMessageCallback : ILobbyMessageListener
    {
        public delegate void CallbackType(GalaxyID lobbyID, GalaxyID senderID, UInt32 messageID, UInt32 messageLength);

        private CallbackType callback;

        public GalaxyLobbyMessageCallback(CallbackType callback)
        {
            this.callback = callback;
        }

        public override void OnLobbyMessageReceived(GalaxyID lobbyID, GalaxyID senderID, UInt32 messageID, UInt32 messageLength)
        {
            callback(lobbyID, senderID, messageID, messageLength);
        }
    }

    /// <summary>
    /// Same byte values as the Steam types, 0 through 3 in declaration order.
    /// </summary>
    enum GalaxyLobbyChatTypes : byte
    {
        ConnectToEndpoint,
        HostPunchToEndpoint,
        Token,
        ResendRequest,
    }

    #endregion

    /// <summary>
    /// First byte of every lobby chat message. The values are implicit 0 through 3, so reordering
    /// them changes the wire format between builds.
    /// </summary>
    enum SteamLobbyChatTypes : byte
    {
        ConnectToEndpoint,
        HostPunchToEndpoint,
        Token,
        ResendRequest,
    }

    #region Techs

    /// <summary>
    /// Width and height pairs in pixels.
    /// </summary>
    private static readonly List<Tuple<int, int>> testResolutions = new List<Tuple<int, int>>()
        {
            new Tuple<int, int>(1920, 1080),
            new Tuple<int, int>(1366, 768),
            new Tuple<int, int>(1600, 900),
            new Tuple<int, int>(1440, 900),
            new Tuple<int, int>(1280, 1024),
            new Tuple<int, int>(1680, 1050),
            new Tuple<int, int>(1360, 768),
            new Tuple<int, int>(1536, 864),
            new Tuple<int, int>(1024, 768),
            new Tuple<int, int>(1280, 800),
            new Tuple<int, int>(1280, 720),
            new Tuple<int, int>(1920, 1200),
            new Tuple<int, int>(2560, 1440),
        };

    private static readonly int[] knownPorts = new int[] { 7278, 7279 };

    /// <summary>
    /// A single shared zero-length array. Through IList, Add and Remove throw
    /// NotSupportedException, so holders cannot grow it.
    /// </summary>
    private static readonly IList<DiscoveredGame> NoDiscoveredGames = new DiscoveredGame[0];


    /// <summary>
    /// Single-tag sets for each player slot, built once and shared.
    /// </summary>
    private static readonly TagSet PlayerOneTags = new TagSet(new[] { Symbols.Player1 });
    private static readonly TagSet PlayerTwoTags = new TagSet(new[] { Symbols.Player2 });
    private static readonly TagSet PlayerThreeTags = new TagSet(new[] { Symbols.Player3 });
    private static readonly TagSet PlayerFourTags = new TagSet(new[] { Symbols.Player4 });

    #endregion

    }
}
