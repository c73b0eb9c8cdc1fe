/*
 * Wraps a SmartFox event with a name and the value of TimeUtils.CurrentTimeMillis taken at
 * construction; only the constructor sets these, because the setters are private.
 */
using Sfs2X.Core;

namespace TaldaRio {
    public class ServerCommand {
        public ServerCommand(string name, BaseEvent evt) {
            Name = name;
            SmartFoxEvent = evt;

            ReceivedTime = TimeUtils.CurrentTimeMillis();
        }

        public string Name {
            get; private set;
        }

        public BaseEvent SmartFoxEvent {
            get; private set;
        }

        public long ReceivedTime {
            get; private set;
        }
    }
}
