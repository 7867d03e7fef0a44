/*
 * Looks up a key in the resource managers in the order given; the first non-null value wins, and a
 * key that none of them knows, such as Unknown.Key, comes back as itself.
 */
using System.Linq;
using System.Resources;

namespace ERP.Domain.Utilities
{
    public class Resources
    {
        private readonly ResourceManager[] _resourceManagers;

        public Resources(params ResourceManager[] resourceManagers)
        {
            _resourceManagers = resourceManagers;
        }

        public string GetByKey(string key)
        {
            return _resourceManagers.Select(manager => manager.GetString(key)).FirstOrDefault(value => value != null) ?? key;
        }
    }
}
