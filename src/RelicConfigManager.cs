using BepInEx.Configuration;

namespace Peldevik.LightsAndDecor
{
    /// <summary>
    /// The add-on's general settings, bound in the plug-in's config file.
    /// </summary>
    internal static class RelicConfigManager
    {
        public static ConfigEntry<HearthSmokeMode> HearthSmoke { get; private set; }

        public static void Init(string pluginGuid, ConfigFile config)
        {
            HearthSmoke = config.Bind("Hearth", "Smoke", HearthSmokeMode.Normal,
                "How much smoke the hearths show: Normal, Reduced or None.");
        }
    }
}
