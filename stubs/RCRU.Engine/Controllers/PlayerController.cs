// Stand-in for the RCRU engine: what drives a character, and a player's controller with the player's stats and belongings.
using System.Collections.Generic;
using RCRU.Engine.Actors;
using RCRU.Engine.Unlocks;

namespace RCRU.Engine.Controllers
{
	public class Controller
	{
	}

	public class Backpack
	{
		public readonly List<InventoryItem> inventory = new List<InventoryItem>();
	}

	public class PlayerController : Controller
	{
		public int playerIndex;
		public UnlockCollection unlockCollection;
		public uint UnlockFlags;
		public byte attack = 15, agility = 15, defense = 15, weapon = 15, strength = 15, throwing = 15, willPower = 15;
		public short maxStamina = RPG.LevelCaps.LevelToMaxPower[1], maxEnergy = RPG.LevelCaps.LevelToMaxEnergy[1];
		public short maxSpecialPower = RPG.LevelCaps.LevelToMaxSpecialPower[1], specialPower = RPG.LevelCaps.LevelToMaxSpecialPower[1];
		public int xp;
		public int Money;
		public int itemIndex;
		public byte comboHitCounter;
		public float lowRumble, highRumble;
		public Backpack backpack = new Backpack();

		public PlayerController(int playerIndex, UnlockCollection unlockCollection)
		{
			this.playerIndex = playerIndex;
			this.unlockCollection = unlockCollection;
		}

		public byte Level => RPG.GetLevelForXp(xp);

		public int TotalInventorySlots
		{
			get { return 5; }
		}

		public bool TryAddXp(UpdateContext context, int amount, bool announce)
		{
			if (amount == 0)
			{
				return false;
			}
			xp += amount;
			return true;
		}

		public InventoryItem GetInventoryItem(Definitions definitions, int index)
		{
			return index >= 0 && index < backpack.inventory.Count ? backpack.inventory[index] : null;
		}

		public int GetMerlinMoveThreshold(Character character)
		{
			return maxStamina / 8;
		}
	}
}
