/// <summary>
/// Web view orientation: portrait at 0 and landscape at 1.
/// </summary>
public enum UniWebViewOrientation {
	Portrait = 0,
	LandScape = 1
}
