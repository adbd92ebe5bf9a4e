// Stands in for ProfileSwitcherLib, the audio driver maker's COM library that switches effect
// profiles when applications start. The stand-in keeps the switcher's data as one XML document,
// shared by every ProfileSwitcherComClass object: a saver gives back what a loader last loaded.
using System.Xml;

namespace ProfileSwitcherLib
{
    public interface ILoader
    {
        void LoadFromXml(string xml);
    }

    public interface ISaver
    {
        void SaveToXml(out string xml);
    }

    public class ProfileSwitcherComClass
    {
        private static readonly object s_lock = new object();
        private static string s_xml = "<ProfileSwitcher />";

        public void GetLoader(ref ILoader loader)
        {
            loader = new Switcher();
        }

        public void GetSaver(ref ISaver saver)
        {
            saver = new Switcher();
        }

        private class Switcher : ILoader, ISaver
        {
            /// <summary>
            /// Malformed XML throws and leaves the kept data unchanged.
            /// </summary>
            public void LoadFromXml(string xml)
            {
                var document = new XmlDocument();
                document.LoadXml(xml);
                lock (s_lock)
                {
                    s_xml = document.OuterXml;
                }
            }

            public void SaveToXml(out string xml)
            {
                lock (s_lock)
                {
                    xml = s_xml;
                }
            }
        }
    }
}
