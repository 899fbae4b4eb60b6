// Stands in for VidLibManaged.TopicExt of the renderer's vm-viewer assembly, which ManagedCppSync
// calls by name for a Topic. The view keeps a marker for each topic it is given, with the heading
// and marker position, and hands them back; attributes and viewpoints it does not change, so it
// keeps none of them.
using System;
using System.Collections.Generic;
using CaldaRel.Geometry;
using CaldaRel.Topics;

namespace VidLibManaged
{
    public static class TopicExt
    {
        private class Marker
        {
            public string Heading;
            public VdcPoint3D Position;
        }

        private static Dictionary<IntPtr, Marker> markers = new Dictionary<IntPtr, Marker>();

        /// <summary>
        /// level is a Topic.ETopicUpdateLevel: All (0), or the Heading and Marker bits. Setting
        /// binds an unbound topic to a new marker; getting an unbound topic changes nothing.
        /// </summary>
        public static void GetSet(Topic topic, bool bGet, int level)
        {
            Marker marker;
            if (!markers.TryGetValue(topic.obj, out marker))
            {
                if (bGet)
                    return;
                topic.obj = ActiveView.NewHandle();
                marker = new Marker();
                markers[topic.obj] = marker;
            }
            Topic.ETopicUpdateLevel updateLevel = (Topic.ETopicUpdateLevel)level;
            bool all = updateLevel == Topic.ETopicUpdateLevel.All;
            if (all || (updateLevel & Topic.ETopicUpdateLevel.Heading) != 0)
            {
                if (bGet)
                    topic.SetHeadingText(marker.Heading, false);
                else
                    marker.Heading = topic.Heading;
            }
            if (all || (updateLevel & Topic.ETopicUpdateLevel.Marker) != 0)
            {
                if (bGet)
                    topic.marker = ActiveView.Copy(marker.Position);
                else
                    marker.Position = ActiveView.Copy(topic.marker);
            }
        }

        public static void RemoveNative(Topic topic)
        {
            markers.Remove(topic.obj);
            topic.UnbindTopic();
        }
    }
}
