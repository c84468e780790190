using System.Collections.Generic;
using System.Linq;

namespace TordeRia.Nfield
{
    /// <summary>
    /// A numbered set of texts: each ResourceItem built with the map adds itself under its key.
    /// </summary>
    public abstract class ResourceMap
    {
        private readonly Dictionary<int, ResourceItem> _items = new Dictionary<int, ResourceItem>();

        /// <summary>
        /// An unknown key gives an item carrying the "not found" text, which is not added to the
        /// map.
        /// </summary>
        public ResourceItem this[int key]
        {
            get
            {
                ResourceItem item;
                return _items.TryGetValue(key, out item) ? item : new ResourceItem(key, TextResources.ResourceNotFound, null);
            }
        }

        /// <summary>
        /// Every item of the map in key order.
        /// </summary>
        public IEnumerable<ResourceItem> AllValues
        {
            get { return _items.Values.OrderBy(item => item.Key).ToList(); }
        }

        internal void Add(ResourceItem item)
        {
            _items.Add(item.Key, item);
        }
    }

    /// <summary>
    /// One numbered text of a ResourceMap.
    /// </summary>
    public sealed class ResourceItem
    {
        public ResourceItem(int key, string message, ResourceMap map)
        {
            Key = key;
            Message = message;
            map?.Add(this);
        }

        public int Key { get; private set; }

        public string Message { get; private set; }
    }
}
