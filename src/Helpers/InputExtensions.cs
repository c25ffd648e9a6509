using System;
using Microsoft.Xna.Framework;
using fwd.rollback;
using RCRU.Engine;

namespace RCRU.Helpers
{
    /// <summary>
    /// Menu and start-button checks over a MultiInputState. Each one compares against the previous
    /// frame's state, so it fires once per press rather than while a button is held.
    /// </summary>
    internal static class InputExtensions
    {
        /// <summary>
        /// One player's test; Is runs it for a given player or for each player in turn.
        /// </summary>
        private delegate bool InputTest(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex);

        private static bool IsMenuUp(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            return currentState.PlayerInputByIndex(lastState, playerIndex).WentDownDirection(PlayerButton.Up);
        }

        private static bool IsMenuDown(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            return currentState.PlayerInputByIndex(lastState, playerIndex).WentDownDirection(PlayerButton.Down);
        }

        private static bool IsMenuLeft(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            return currentState.PlayerInputByIndex(lastState, playerIndex).WentDownDirection(PlayerButton.Left);
        }

        private static bool IsMenuRight(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            return currentState.PlayerInputByIndex(lastState, playerIndex).WentDownDirection(PlayerButton.Right);
        }

        private static bool IsMenuNext(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            // Uses the same button as IsMenuBumperRight, so one press answers both checks.
            return currentState.PlayerInputByIndex(lastState, playerIndex).WentDown(PlayerButton.Special);
        }

        private static bool IsMenuPrev(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            // Uses the same button as IsMenuBumperLeft, so one press answers both checks.
            return currentState.PlayerInputByIndex(lastState, playerIndex).WentDown(PlayerButton.Select);
        }

        private static bool IsMenuSelect(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            var pi = currentState.PlayerInputByIndex(lastState, playerIndex);
            // Either Jump or Punch confirms.
            return pi.WentDown(PlayerButton.Jump) || pi.WentDown(PlayerButton.Punch);
        }

        private static bool IsMenuCancel(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            var pi = currentState.PlayerInputByIndex(lastState, playerIndex);
            // Either Grab or Kick backs out.
            return pi.WentDown(PlayerButton.Grab) || pi.WentDown(PlayerButton.Kick);
        }

        private static bool IsMenuBumperRight(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            return currentState.PlayerInputByIndex(lastState, playerIndex).WentDown(PlayerButton.Special);
        }

        private static bool IsMenuBumperLeft(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            return currentState.PlayerInputByIndex(lastState, playerIndex).WentDown(PlayerButton.Select);
        }

        private static bool IsPlayerStart(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            return currentState.PlayerInputByIndex(lastState, playerIndex).WentDown(PlayerButton.Start);
        }

        /// <summary>
        /// A null controllingPlayer accepts input from any of the four players.
        /// </summary>
        public static bool IsMenuUp(this MultiInputState currentState, MultiInputState lastState, PlayerIndex? controllingPlayer = null)
        {
            return currentState.Is(IsMenuUp, lastState, controllingPlayer, out var _);
        }

        public static bool IsMenuDown(this MultiInputState currentState, MultiInputState lastState, PlayerIndex? controllingPlayer = null)
        {
            return currentState.Is(IsMenuDown, lastState, controllingPlayer, out var _);
        }

        public static bool IsMenuLeft(this MultiInputState currentState, MultiInputState lastState, PlayerIndex? controllingPlayer = null)
        {
            return currentState.Is(IsMenuLeft, lastState, controllingPlayer, out var _);
        }

        /// <summary>
        /// This overload also reports which player pressed, for menus that hand control to that
        /// player.
        /// </summary>
        public static bool IsMenuLeft(this MultiInputState currentState, MultiInputState lastState, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return currentState.Is(IsMenuLeft, lastState, controllingPlayer, out playerIndex);
        }

        public static bool IsMenuRight(this MultiInputState currentState, MultiInputState lastState, PlayerIndex? controllingPlayer = null)
        {
            return currentState.Is(IsMenuRight, lastState, controllingPlayer, out var _);
        }

        public static bool IsMenuRight(this MultiInputState currentState, MultiInputState lastState, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return currentState.Is(IsMenuRight, lastState, controllingPlayer, out playerIndex);
        }

        public static bool IsMenuNext(this MultiInputState currentState, MultiInputState lastState, PlayerIndex? controllingPlayer)
        {
            return currentState.Is(IsMenuNext, lastState, controllingPlayer, out _);
        }

        public static bool IsMenuNext(this MultiInputState currentState, MultiInputState lastState, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return currentState.Is(IsMenuNext, lastState, controllingPlayer, out playerIndex);
        }

        public static bool IsMenuPrev(this MultiInputState currentState, MultiInputState lastState, PlayerIndex? controllingPlayer)
        {
            return currentState.Is(IsMenuPrev, lastState, controllingPlayer, out _);
        }

        public static bool IsMenuPrev(this MultiInputState currentState, MultiInputState lastState, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return currentState.Is(IsMenuPrev, lastState, controllingPlayer, out playerIndex);
        }

        public static bool IsMenuSelect(this MultiInputState currentState, MultiInputState lastState, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return currentState.Is(IsMenuSelect, lastState, controllingPlayer, out playerIndex);
        }

        public static bool IsMenuCancel(this MultiInputState currentState, MultiInputState lastState, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return currentState.Is(IsMenuCancel, lastState, controllingPlayer, out playerIndex);
        }

        public static bool IsMenuBumperLeft(this MultiInputState currentState, MultiInputState lastState,
            PlayerIndex? controllingPlayer)
        {
            return currentState.Is(IsMenuBumperLeft, lastState, controllingPlayer, out _);
        }

        public static bool IsMenuBumperRight(this MultiInputState currentState, MultiInputState lastState,
            PlayerIndex? controllingPlayer)
        {
            return currentState.Is(IsMenuBumperRight, lastState, controllingPlayer, out _);
        }

        public static bool IsPlayerStart(this MultiInputState currentState, MultiInputState lastState,
            PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return currentState.Is(IsPlayerStart, lastState, controllingPlayer, out playerIndex);
        }

        internal static bool AnythingWentDown(this MultiInputState currentState,
            MultiInputState lastState)
        {
            // All four players are evaluated before combining, unlike Is, which stops at the first
            // match.
            var one = currentState.PlayerInputByIndex(lastState, PlayerIndex.One).AnythingWentDown();
            var two = currentState.PlayerInputByIndex(lastState, PlayerIndex.Two).AnythingWentDown();
            var three = currentState.PlayerInputByIndex(lastState, PlayerIndex.Three).AnythingWentDown();
            var four = currentState.PlayerInputByIndex(lastState, PlayerIndex.Four).AnythingWentDown();
            return one || two || three || four;
        }

        /// <summary>
        /// With no controlling player, players One to Four are tried in order and the first match
        /// wins. If none match, playerIndex is left at Four because it is assigned before each
        /// call, so callers must check the return value first.
        /// </summary>
        private static bool Is(this MultiInputState currentState, InputTest test, MultiInputState lastState,
            PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer == null)
            {
                return test(currentState, lastState, playerIndex = PlayerIndex.One)
                       || test(currentState, lastState, playerIndex = PlayerIndex.Two)
                       || test(currentState, lastState, playerIndex = PlayerIndex.Three)
                       || test(currentState, lastState, playerIndex = PlayerIndex.Four);
            }
            else
            {
                // Only the named player is tested. Presses by the other players are ignored.
                playerIndex = controllingPlayer.Value;
                return test(currentState, lastState, playerIndex);
            }
        }

        /// <summary>Returns the requested input state for a player, compared against the previous state.</summary>
        public static PlayerInput PlayerInputByIndex(this MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            var current = currentState.GetByPlayerIndex(playerIndex);
            var last = lastState.GetByPlayerIndex(playerIndex);
            // PlayerInput takes the previous state first and the current state second.
            return new PlayerInput(last, current);
        }

        /// <summary>
        /// Only the four fixed players are supported.
        /// </summary>
        private static InputState GetByPlayerIndex(this MultiInputState state, PlayerIndex playerIndex)
        {
            switch (playerIndex)
            {
                case PlayerIndex.One:
                    return state.Player1;
                case PlayerIndex.Two:
                    return state.Player2;
                case PlayerIndex.Three:
                    return state.Player3;
                case PlayerIndex.Four:
                    return state.Player4;
                default:
                    // Any other PlayerIndex value throws instead of falling back to a player.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
