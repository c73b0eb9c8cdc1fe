/*
 * Log levels numbered 1 to 4 in rising order, with None last at 4.
 */
namespace HG {
	public enum LogLevel {
		Info = 1,
		Warning = 2,
		Error = 3,
		None = 4
	}
}
