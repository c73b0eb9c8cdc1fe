// Stand-in for Sfs2X.Logging.LogLevel (SmartFoxServer 2X client): the levels of the client's log.
namespace Sfs2X.Logging
{
	public enum LogLevel { DEBUG = 100, INFO = 200, WARN = 300, ERROR = 400 }
}
