using System.Reflection;
using System.Resources;
using Xamarin.Forms;

namespace DrateRix.Helpers
{
    /// <summary>
    /// Interface to system resource management services.
    /// </summary>
    public interface IResourceManagerService
    {
        /// <summary>
        /// Returns an instance of the ResourceManager from the running device.
        /// Including language settings.
        /// </summary>
        ResourceManager GetResourceManager(string baseName, Assembly assembly);

        /// <summary>
        ///	Sets the language for the device resource manager.
        /// </summary>
        void SetLanguage(string code);
    }
}
