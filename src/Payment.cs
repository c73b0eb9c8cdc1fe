/*
 * Wraps a server payment record. UpdateObject maps the currency byte to CurrencyTypes and wraps
 * the nested platform and pack objects with CreateOrEmpty.
 */
using Sfs2X.Entities.Data;
using UnityEngine;
using System.Xml.Serialization;
using TaldaRio.Model.Store;

public class Payment : SFSObjectWrapper<Payment>
{
	/// <summary>
	/// Enum ordinals differ from the wire bytes. For example, ItemPack is 2 here but arrives as
	/// byte 3.
	/// </summary>
	public enum CurrencyTypes
	{
		Coins,
		Credits,
		ItemPack,
		SubscriptionPack
	}

	public Payment(object obj) : base(obj)
	{
	}

	public long Date { get { return GetLong("date"); } }
	public CurrencyTypes CurrencyType { get; private set; }
	public string Price { get { return GetString("price"); } }
	public string Description { get { return GetString("description"); } }
	public PaymentPlatform PaymentPlatform { get; private set; }
	public Pack Pack { get; private set; }

	public override void UpdateObject()
	{
		base.UpdateObject();

		// Byte 2 is not mapped. Any unmapped code leaves CurrencyType unchanged, which is Coins on
		// a new object.
		switch (GetByte("currencyType"))
		{
		case 0:
			CurrencyType = CurrencyTypes.Coins;
			break;
		case 1:
			CurrencyType = CurrencyTypes.Credits;
			break;
		case 3:
			CurrencyType = CurrencyTypes.ItemPack;
			break;
		case 4:
			CurrencyType = CurrencyTypes.SubscriptionPack;
			break;
		}

		PaymentPlatform = SFSObjectWrapper<PaymentPlatform>.CreateOrEmpty(GetObject("paymentPlatform"));
		Pack = SFSObjectWrapper<Pack>.CreateOrEmpty(GetObject("pack"));
	}
}
