/*
 * Screen aspect ratios numbered 0 to 4, with Unknown at 5.
 */
namespace TaldaRio {
	public enum ScreenAspectRatio {
		Ratio16X9 = 0,
		Ratio16X10 = 1,
		Ratio3X2 = 2,
		Ratio4X3 = 3,
		Ratio3X4 = 4,

		Unknown = 5
	}
}
