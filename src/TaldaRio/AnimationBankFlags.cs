namespace TaldaRio
{
	/// <summary>
	/// Base class for all bank falgs
	/// </summary>
	public abstract class AnimationBankFlags
	{
	}

	/// <summary>
	/// Marks a bank as a game bank
	/// </summary>
	public class IsGameBank : AnimationBankFlags, IGameBank
	{ }

	/// <summary>
	/// Marks a bank as a common bank
	/// </summary>
	public class IsCommonBank : AnimationBankFlags, ICommonBank
	{ }
}
