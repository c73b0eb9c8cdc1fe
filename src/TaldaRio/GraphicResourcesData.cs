/*
 * Exposes one graphic resource entry as read-only properties. Each property looks up its key in
 * the wrapped object on every access and falls back to -1, an empty string or false when the key
 * is absent.
 */
using System;


namespace TaldaRio
{
    /// <summary>
    /// This class represents a Graphic Resource object to be returned to the client with the
    /// <value>SmartFoxMessageType.GraphicResourcesReply</value> message
    /// </summary>
    public class GraphicResourcesData : SFSObjectWrapper<GraphicResourcesData>
    {
        public GraphicResourcesData(object obj) : base(obj) { }

        public int Id { get { return GetInt("id", -1); } }

        public String Name { get { return GetString("name", String.Empty); } }

        public String Path
        {
            get
            {
                string path = GetString("path", String.Empty);

                // Strips at most one trailing slash, so "gfx/ui/" becomes "gfx/ui" and "gfx//"
                // becomes "gfx/". An empty path, or one with no trailing slash, is returned
                // unchanged.
                if (path.Length > 0 && path.EndsWith("/"))
                {
                    path = path.Remove(path.Length - 1, 1);
                }

                return path;
            }
        }

        public int TriggerTime { get { return GetInt("triggerTime", -1); } }

        public int Duration { get { return GetInt("duration", -1); } }

        public bool Animation {get { return GetBool("animation", false);  } }

        public override String ToString()
        {
            return string.Format("[id: {0}, name: {1}, path: {2}, triggerTime: {3}, duration: {4}, animation: {5}]", Id, Name, Path, TriggerTime, Duration, Animation);
        }
    }
}
