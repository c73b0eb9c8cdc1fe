/// <summary>
/// Exposes an access token through its string form.
/// </summary>
public interface IAccessToken {
    string TokenString { get; }
}
