
/// <summary>
/// Wrapper over a server payment-platform object that exposes its uid, resources and
/// defaultCurrency strings.
/// </summary>
public class PaymentPlatform : SFSObjectWrapper<PaymentPlatform>
{
	public PaymentPlatform(object obj) : base(obj)
	{
	}

	public string UId { get { return GetString("uid"); } }
	public string Resources { get { return GetString("resources"); } }
	public string DefaultCurrency { get { return GetString("defaultCurrency"); } }

}
