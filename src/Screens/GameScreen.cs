using System;
using System.Linq;
using RCRU.Engine;
using Microsoft.Xna.Framework;
using fwd.rollback;
using RCRU.Engine.UI;
using Pixel3D;
using RCRU.Engine.Input;
using RCRU.Engine.Audio;

namespace RCRU.Screens
{
    /// <summary>
    /// An enum describing the screen transition state.
    /// </summary>
    public enum ScreenTransition
    {
        TransitionOn,
        Active,
        Hidden,
        TransitionOff
    }

    public abstract class GameScreen
    {
        /// <summary>
        /// This reads through ScreenManager, so it throws until ScreenManager has been assigned.
        /// </summary>
        public CustomDrawContext DrawContext { get { return ScreenManager.drawContext; } }

        

        /// <summary>
        /// The screen manager is the object holding and iterating all the screens. See ScreenManager class
        /// for more information.
        /// </summary>
        public ScreenManager ScreenManager { get; internal set; }

        /// <summary>
        /// If the PlayerIndex registered here, then its inputs will be passed to the screen.
        /// If null, all inputs are passed to the screen.
        /// </summary>
        public PlayerIndex? ControllingPlayer { get; internal set; }

        // <summary> Indicates whether or not this is a popup screen. </summary>
        public bool IsPopup { get; protected set; }

        /// <summary>
        /// If true, then this is considered playing the game (e.g. drawing the HUD) for screens underneath it.
        /// </summary>
        public bool IsHUD { get; set; }

        /// <summary>
        /// If true, the screen is exiting and ExitScreen() has been called but not been finished yet.
        /// </summary>
        public bool IsActive { get { return !otherScreenHasFocus && (ScreenTransition == ScreenTransition.TransitionOn || ScreenTransition == ScreenTransition.Active); } }

        /// <summary> Indicates how long the screen takes to transition on when it's activated. </summary>
        public TimeSpan TransitionOnTime { get; protected set; }

        /// <summary> Indicates how long the screen takes to transition off when it's deactivated. </summary>
        public TimeSpan TransitionOffTime { get; protected set; }

        /// <summary> Indicates its transition when it is activated, whether it is on/off/hidden/etc </summary>
        public ScreenTransition ScreenTransition { get; protected set; }

        /// <summary>
        /// If true, the screen is exiting and ExitScreen() has been called but not been finished yet.
        /// </summary>
        public bool IsExiting { get; protected internal set; }

        // A flag for if there is another screen on top of this one.
        private bool otherScreenHasFocus;

        /// <summary>
        /// Default constructor for GameScreen. 
        /// </summary>
        protected GameScreen()
        {
          Initialize();
        }

        /// <summary>
        /// Our constructor and "reset" method.
        /// </summary>
        private void Initialize()
        {
          TransitionOffTime = TimeSpan.Zero;
          TransitionOnTime = TimeSpan.Zero;
          IsPopup = false;
          IsHUD = false;
          // New or reset screens start in TransitionOn, so their first Update runs the on
          // transition.
          ScreenTransition = ScreenTransition.TransitionOn;
          IsExiting = false;
        }
        #region reset

        /// <summary>
        /// Called from RCRUGame.
        /// </summary>
        public virtual void Reset(GameMenu gameMenu)
        {
          // Reset reuses Initialize, so transition times and IsPopup that a derived constructor
          // set are cleared back to zero and false.
          this.Initialize();
        }
        #endregion
        #region Content Loading and Unloading
        public virtual void LoadContent()
        {

        }

        public virtual void UnloadContent()
        {

        }

        #endregion

        #region Update, Draw, HandleInput and etc.

        /// <summary>
        /// Called from RCRUGame.
        /// </summary>
        public virtual void Update(GameMenu gameMenu, GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
          //Update some data needed to handle transitions
          this.otherScreenHasFocus = otherScreenHasFocus;

          // if this is exiting
          if (IsExiting)
          {
            // This is set every frame while exiting, so the screen reports TransitionOff until
            // removed, even if it was Hidden or Active before.
            ScreenTransition = ScreenTransition.TransitionOff;
            // The off transition runs with direction -1; the screen is removed on the first frame
            // UpdateTransition reports it finished.
            if (!UpdateTransition(gameTime, TransitionOffTime, -1))
            {
              // when the transition finishes, remove the screen
              ScreenManager.RemoveScreen(this);
            }
          }
          // covered by another screen, and in the process of transitioning?
          else if (coveredByOtherScreen)
          {
            // A covered screen runs the same off transition as an exiting one but is never removed
            // here; once finished it stays Hidden until uncovered.
            if (UpdateTransition(gameTime, TransitionOffTime, -1))
            {
              ScreenTransition = ScreenTransition.TransitionOff;
            }
            else
            {
              ScreenTransition = ScreenTransition.Hidden;
            }

          }
          // On screen
          else
          {
            // An uncovered screen, including one that was Hidden, runs the on transition with
            // direction 1 and becomes Active when it finishes.
            if (UpdateTransition(gameTime, TransitionOnTime, 1))
            {
              ScreenTransition = ScreenTransition.TransitionOn;
            }
            else
            {
              ScreenTransition = ScreenTransition.Active;
            }
          }
        }

        public virtual void HandleInput(GameMenu gameMenu, MultiInputState currentInput, MultiInputState lastInput)
        {

        }

        

        public virtual void Draw(DrawableGameMenu gameMenu, Camera camera)
        {

        }

        #endregion

        /// <summary>
        /// Called when the screen is about to be removed, in the middle of ScreenManager.Update call.
        /// </summary>
        public virtual void OnRemoved()
        {

        }

        #region transition

        /// <summary>
        /// Abstract method to update the transition
        /// </summary>
        /// <param name="gameTime">GameTime object</param>
        /// <param name="totalDuration">the time length of the transition</param>
        /// <param name="direction">if the screen should go on or off. 1 = going on, -1 = going off</param>
        /// <returns>true if the transition is still running, false if it is finished.</returns>
        public abstract bool UpdateTransition(GameTime gameTime, TimeSpan totalDuration, int direction);

        /// <summary>
        /// Removes the screen, or starts its off transition if it has one.
        /// </summary>
        public virtual void ExitScreen()
        {
          // Current sounds are rolled off on both paths, before any removal.
          SoundEffectManager.RollOffCurrentSounds();
          // With no off time the screen is removed at once and IsExiting stays false, so Update
          // never runs an off transition for it.
          if (TransitionOffTime == TimeSpan.Zero)
          {
            ScreenManager.RemoveScreen(this);
            return;
          }
          // Removal now waits for Update to finish the off transition.
          IsExiting = true;
        }

        #endregion

    }
}
