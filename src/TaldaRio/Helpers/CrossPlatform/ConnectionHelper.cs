namespace TaldaRio.Helpers.CrossPlatform
{
	/// <summary> Connection state queries. </summary>
	public static class ConnectionHelper
	{
	}
}
