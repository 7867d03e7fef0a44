/*
 * Resolves the Client\Configs and Client\Utilities folders under the ClickOnce data directory,
 * creates each one if it is missing, and returns its full path.
 */
using System.IO;

namespace ERP.Domain.Components
{
    public enum AssetType { Configs, Utilities }

    public static class DynaAssetsManager
    {
        public static string GetClientConfigsPath() => _getClientAssetsPath(AssetType.Configs);

        public static string GetClientUtilitiesPath() => _getClientAssetsPath(AssetType.Utilities);

        private static string _getClientAssetsPath(AssetType assetType)
        {
            return Directory.CreateDirectory(Path.Combine(ApplicationUpdatesManager.DataDirectory, "Client", assetType.ToString())).FullName;
        }
    }
}
