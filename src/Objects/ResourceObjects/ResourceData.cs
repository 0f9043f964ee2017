/*
 * Describes one resource entry: either a typed amount with no item, or a Loot entry carrying an
 * item, whose amount is then -1.
 */
using SpaceSalvagerBeta.Objects.Data;

namespace SpaceSalvagerBeta.Objects.ResourceObjects
{
	public struct ResourceData
	{
		private ResourceType mType;
		private int mAmount;
		private ItemData mItem;
		public ResourceType Type{get{return mType;}}
		public int Amount{get{return mAmount;}}
		public ItemData Item{get{return mItem;}}
		public ResourceData(ResourceType type, int amount)
		{
			mType = type;
			mAmount = amount;
			mItem = null;
		}
		public ResourceData (ItemData item)
		{
			mType = ResourceType.Loot;
			mAmount = -1;
			mItem = item;
		}
	}
}
