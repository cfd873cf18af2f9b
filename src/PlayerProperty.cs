/*
 * Tracks the player's counters (diamonds, stones, keys, bombs) and state flags during a level.
 * ChangeByItem applies an item's effect when the player enters it. HasMoney checks in advance
 * whether the counters can cover an item's negative amounts. SaveState and LoadState write and
 * read the nine fields one per line in a fixed order.
 */
using System;
using System.IO;

namespace MissionLib
	{
	public class PlayerProperty
		{
		public short Diamond;
		public short Stone;
		public short IronKey;
		public short WoodenKey;
		public short Bomb;
		public bool Immortality;
		public bool Bike;
		public bool Arrows;
		public bool ExitOpen;

		/// <summary>
		/// Returns false at once for items that change no property; otherwise it reports whether
		/// any field actually changed, which callers use to decide on the enter sound.
		/// </summary>
		public bool ChangeByItem(ItemProperites item)
			{
			if (!item.Hard_Enter_ChangeProperty)
				{
				return false;
				}

			bool changed= false;

			// Multiplier: 0 replaces each counter with the item's amount, and 1 adds the amount.
			// With Diamond 5 and an amount of -2, add mode gives 3, while set mode gives -2, which
			// the clamp below raises to 0.
			short value= (item.Hard_Enter_ChangeProperty_SetNumbers) ? (short) 0 : (short) 1;

			short orig= this.Diamond;
			this.Diamond= (short)(this.Diamond * value + item.Hard_Enter_ChangeProperty_Diamond);
			// Counters are clamped at zero, so an item can take away more than the player has
			// without going negative.
			if (this.Diamond < 0)
				{
				this.Diamond= 0;
				}
			if (this.Diamond != orig) changed= true;

			orig= this.Stone;
			this.Stone= (short)(this.Stone * value + item.Hard_Enter_ChangeProperty_Stone);
			if (this.Stone < 0)
				{
				this.Stone= 0;
				}
			if (this.Stone != orig) changed= true;

			orig= this.IronKey;
			this.IronKey= (short)(this.IronKey * value + item.Hard_Enter_ChangeProperty_IronKey);
			if (this.IronKey < 0)
				{
				this.IronKey= 0;
				}
			if (this.IronKey != orig) changed= true;

			orig= this.WoodenKey;
			this.WoodenKey= (short)(this.WoodenKey * value + item.Hard_Enter_ChangeProperty_WoodenKey);
			if (this.WoodenKey < 0)
				{
				this.WoodenKey= 0;
				}
			if (this.WoodenKey != orig) changed= true;

			orig= this.Bomb;
			this.Bomb= (short)(this.Bomb * value + item.Hard_Enter_ChangeProperty_Bomb);
			if (this.Bomb < 0)
				{
				this.Bomb= 0;
				}
			if (this.Bomb != orig) changed= true;

			// A flag changes only when the item names it: with SetStates it is forced to
			// SetStates_To, otherwise it is toggled. ExitOpen is never touched here.
			bool origBool= this.Immortality;
			if (item.Hard_Enter_ChangeProperty_Immortality)
				{
				this.Immortality= (item.Hard_Enter_ChangeProperty_SetStates) ? item.Hard_Enter_ChangeProperty_SetStates_To : !this.Immortality;
				if (this.Immortality != origBool) changed= true;
				}

			origBool= this.Bike;
			if (item.Hard_Enter_ChangeProperty_Bike)
				{
				this.Bike= (item.Hard_Enter_ChangeProperty_SetStates) ? item.Hard_Enter_ChangeProperty_SetStates_To : !this.Bike;
				if (this.Bike != origBool) changed= true;
				}

			origBool= this.Arrows;
			if (item.Hard_Enter_ChangeProperty_Arrows)
			  {
				this.Arrows= (item.Hard_Enter_ChangeProperty_SetStates) ? item.Hard_Enter_ChangeProperty_SetStates_To : !this.Arrows;
				if (this.Arrows != origBool) changed= true;
				}

			return changed;
			}

		/// <summary>
		/// Only additive changes can be refused; set-mode items and items without property changes
		/// always pass. Each negative amount must be covered by the current counter, so Stone 2
		/// against an amount of -3 fails because 2 &lt; 3. Positive amounts are not checked.
		/// </summary>
		public bool HasMoney(ItemProperites item)
			{
			if (!item.Hard_Enter_ChangeProperty)
				{
				return true;
				}

			if (item.Hard_Enter_ChangeProperty_SetNumbers)
				{
				return true;
				}

			if (item.Hard_Enter_ChangeProperty_Diamond < 0)
				{
				if (this.Diamond < -item.Hard_Enter_ChangeProperty_Diamond)
					{
					return false;
					}
				}

			if (item.Hard_Enter_ChangeProperty_Stone < 0)
				{
				if (this.Stone < -item.Hard_Enter_ChangeProperty_Stone)
					{
					return false;
					}
				}

			if (item.Hard_Enter_ChangeProperty_IronKey < 0)
				{
				if (this.IronKey < -item.Hard_Enter_ChangeProperty_IronKey)
					{
					return false;
					}
				}

			if (item.Hard_Enter_ChangeProperty_WoodenKey < 0)
				{
				if (this.WoodenKey < -item.Hard_Enter_ChangeProperty_WoodenKey)
					{
					return false;
					}
				}

			if (item.Hard_Enter_ChangeProperty_Bomb < 0)
				{
				if (this.Bomb < -item.Hard_Enter_ChangeProperty_Bomb)
					{
					return false;
					}
				}

			return true;
			}

		/// <summary>
		/// The order must match LoadState exactly; booleans are written as "True" or "False".
		/// </summary>
		public void SaveState(StreamWriter stream)
			{
			stream.WriteLine(this.Diamond);
			stream.WriteLine(this.Stone);
			stream.WriteLine(this.IronKey);
			stream.WriteLine(this.WoodenKey);
			stream.WriteLine(this.Bomb);
			stream.WriteLine(this.Immortality);
			stream.WriteLine(this.Bike);
			stream.WriteLine(this.Arrows);
			stream.WriteLine(this.ExitOpen);
			}

		/// <summary>
		/// A missing line reads as null, which Convert.ToInt16 turns into 0 and Convert.ToBoolean
		/// into false.
		/// </summary>
		public void LoadState(StreamReader stream)
			{
			this.Diamond= Convert.ToInt16(stream.ReadLine());
			this.Stone= Convert.ToInt16(stream.ReadLine());
			this.IronKey= Convert.ToInt16(stream.ReadLine());
			this.WoodenKey= Convert.ToInt16(stream.ReadLine());
			this.Bomb= Convert.ToInt16(stream.ReadLine());
			this.Immortality= Convert.ToBoolean(stream.ReadLine());
			this.Bike= Convert.ToBoolean(stream.ReadLine());
			this.Arrows= Convert.ToBoolean(stream.ReadLine());
			this.ExitOpen= Convert.ToBoolean(stream.ReadLine());
			}
		}
	}
