// Stand-in for the RCRU engine: a character in a level (no fighting: it only keeps its stats and state).
using Microsoft.Xna.Framework;
using Pixel3D.Animations;
using RCRU.Engine.Controllers;

namespace RCRU.Engine.Actors
{
	public class Character : global::RCRU.Engine.Ambulator
	{
		public class StoryBallisticState : State
		{
		}

		public class HidingState : State
		{
		}

		public class PauseStunnedState : State
		{
		}

		public struct AlphaMask
		{
			public Rectangle Bounds;
		}

		public CharacterType Type;
		public byte skinIndex;
		public AnimationSet animationSet;
		public AnimationPlayer currentAnimation;
		public State CurrentState = new global::RCRU.Engine.Actors.Ambulator.IdleState();
		public Team team = Team.Good;
		public short stamina, energy;
		public sbyte cpuPlayerIndex = -1;
		public Character lastHitBy;
		public Actor lastDamageSource;
		public string customName;
		public bool active = true;
		public WeaponType? weapon;

		protected Character()
		{
		}

		public Character(CharacterType type, byte skinIndex, AnimationSet animationSet, Controller controller)
		{
			Type = type;
			this.skinIndex = skinIndex;
			this.animationSet = animationSet;
			this.controller = controller;
			var pc = controller as PlayerController;
			stamina = pc != null ? pc.maxStamina : RPG.LevelCaps.LevelToMaxPower[1];
			energy = pc != null ? pc.maxEnergy : RPG.LevelCaps.LevelToMaxEnergy[1];
		}

		public bool IsPlayer
		{
			get { return controller is PlayerController; }
		}

		public bool HasNoHealth
		{
			get { return stamina <= 0; }
		}

		public bool AllDead
		{
			get { return stamina <= 0; }
		}

		public string Name
		{
			get { return customName ?? Type.ToString(); }
		}

		public short GetMaxPower(RCRUGameState gameState)
		{
			var pc = controller as PlayerController;
			return pc != null ? pc.maxStamina : RPG.LevelCaps.LevelToMaxPower[1];
		}

		public AlphaMask GetAlphaMask()
		{
			return new AlphaMask { Bounds = new Rectangle(position.X - 8, position.Y, 16, 48) };
		}

		public void KnockDown(UpdateContext context, Character by)
		{
			lastHitBy = by;
		}

		public void EquipWeapon(UpdateContext context, WeaponType weaponType, bool announce)
		{
			weapon = weaponType;
		}
	}
}
