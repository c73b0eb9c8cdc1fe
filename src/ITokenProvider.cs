/// <summary>
/// Returns an IAccessToken from GetToken.
/// </summary>
public interface ITokenProvider {
	IAccessToken GetToken();
}
