/*
 * Saves the app's session state, with one nested dictionary per registered frame, to an XML file
 * through FileBridge and reads it back. Frames must be registered before RestoreAsync runs, or
 * their saved navigation is not handed back. SaveAsync copies each frame's navigation string into
 * its dictionary before writing, and RestoreAsync replaces SessionState before restoring frames.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using Windows.UI.Xaml.Controls;
using IxteRex.Bridge;

namespace IxteRex.Common
{
    /// <summary>
    /// Keeps the session state, each registered frame's navigation and pages' states among it, across a
    /// termination of the app: SaveAsync when it is suspended, RestoreAsync when it is launched again.
    /// </summary>
    public static class SuspensionManager
    {
        private const string SessionStateFile = "_sessionState.xml";
        private const string NavigationKey = "Navigation";

        private static readonly Dictionary<Frame, string> registeredFrames = new Dictionary<Frame, string>();
        /// <summary>
        /// Listing Dictionary&lt;string, object&gt; as a known type lets the nested frame and page
        /// dictionaries, stored as object values, be written and read back.
        /// </summary>
        private static readonly DataContractSerializer serializer = new DataContractSerializer(
            typeof(Dictionary<string, object>), new[] { typeof(Dictionary<string, object>) });

        public static Dictionary<string, object> SessionState { get; private set; } = new Dictionary<string, object>();

        public static void RegisterFrame(Frame frame, string sessionStateKey)
        {
            // Registering the same frame again replaces its key, and two frames given one key
            // share one state dictionary.
            registeredFrames[frame] = sessionStateKey;
        }

        public static Dictionary<string, object> SessionStateForFrame(Frame frame)
        {
            // An unregistered frame throws KeyNotFoundException here; a registered frame with no
            // entry yet gets an empty dictionary on first use.
            var key = registeredFrames[frame];
            if (!SessionState.ContainsKey(key))
                SessionState[key] = new Dictionary<string, object>();
            return (Dictionary<string, object>)SessionState[key];
        }

        public static async Task SaveAsync()
        {
            // The navigation string shares the frame dictionary with NavigationHelper's "Page-"
            // keys, so the names do not collide.
            foreach (var frame in registeredFrames.Keys)
                SessionStateForFrame(frame)[NavigationKey] = frame.GetNavigationState();

            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
                serializer.WriteObject(writer, SessionState);
            await FileBridge.WriteAllText(SessionStateFile, text.ToString());
        }

        public static async Task RestoreAsync()
        {
            // With no saved file, the current SessionState and the frames' navigation are left as
            // they are.
            if (!await FileBridge.Exists(SessionStateFile))
                return;
            using (var reader = XmlReader.Create(new StringReader(await FileBridge.ReadAllText(SessionStateFile))))
                SessionState = (Dictionary<string, object>)serializer.ReadObject(reader);

            foreach (var frame in registeredFrames.Keys)
            {
                var frameState = SessionStateForFrame(frame);
                // A frame registered after the file was written finds only a fresh empty
                // dictionary and keeps its current navigation.
                if (frameState.ContainsKey(NavigationKey))
                    frame.SetNavigationState((string)frameState[NavigationKey]);
            }
        }
    }
}
