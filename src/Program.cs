using Windows.ApplicationModel.Activation;

namespace IxteRex
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        static void Main(string[] args)
        {
            // Start blocks until the app exits, and App must be created inside the callback so it
            // lives on the UI thread.
            Windows.UI.Xaml.Application.Start((p) => new App());
        }
    }
}
