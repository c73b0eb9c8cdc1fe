/*
 * Wraps a server-sent data object as a currency pack. Most properties read their field on each
 * access. UpdateObject derives CurrencyType from a byte code and rebuilds Benefits from the "be"
 * array.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

public class Pack : SFSObjectWrapper<Pack>
{
	public Pack(object obj) : base(obj)
	{
	}

	public short IdCurrencyPack { get { return GetShort("idCurrencyPack", -1); } }
	public int Amount { get { return GetInt("amount"); } }
	public Payment.CurrencyTypes CurrencyType { get; private set; }
	public string Image { get { return GetString("image"); } }
	public string ImagePack { get { return GetString("imagePack"); } }
	public string Title { get { return GetString("title"); } }
	public string Description { get { return GetString("description"); } }
	public List<Benefit> Benefits { get; private set; }
	public float Multiplier { get { return GetFloat("multiplierf", 1); } }

	public override void UpdateObject()
	{
		base.UpdateObject();

		// Byte 2, or any other unmapped code, leaves CurrencyType unchanged. On a new object that
		// value is the enum default, Coins.
		switch (GetByte("currencyType"))
		{
		case 0:
			CurrencyType = Payment.CurrencyTypes.Coins;
			break;
		case 1:
			CurrencyType = Payment.CurrencyTypes.Credits;
			break;
		case 3:
			CurrencyType = Payment.CurrencyTypes.ItemPack;
			break;
		case 4:
			CurrencyType = Payment.CurrencyTypes.SubscriptionPack;
			break;
		}

		// A missing "be" field falls back to a new empty SFSArray, so CreateFromArray is given an
		// empty array instead of null.
		Benefits = SFSObjectWrapper<Benefit>.CreateFromArray(GetCollection("be", new SFSArray()));
	}
}
