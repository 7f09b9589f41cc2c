/*
 * Holds the version string passed to the BepInPlugin attribute.
 */
namespace EssenceForAll
{
    internal static class PluginInfo
    {
        public const string Version = "1.0.1";
    }
}
