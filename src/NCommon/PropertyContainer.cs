using System;
using System.Collections.Generic;

namespace NCommon
{
    /// <summary>
    /// Numbered property containers. Container 0 is shared; GetPropertyContainer makes a new one
    /// holding a copy of container 0.
    /// </summary>
    public class PropertyContainer<T>
    {
        private readonly Dictionary<uint, Dictionary<T, object>> iContainers = new Dictionary<uint, Dictionary<T, object>>();
        private uint iLastContainer = 0;

        public PropertyContainer()
        {
            iContainers[0] = new Dictionary<T, object>();
        }

        /// <summary>
        /// Reads a property; one never set reads as default.
        /// </summary>
        public V GetProperty<V>(T aProperty, uint aContainer)
        {
            V value = default(V);
            TryGetProperty<V>(aProperty, aContainer, ref value);
            return value;
        }

        /// <summary>
        /// Reads a property; false when it was never set in that container.
        /// </summary>
        public bool TryGetProperty<V>(T aProperty, uint aContainer, ref V aValue)
        {
            object value;
            lock (iContainers)
            {
                Dictionary<T, object> container;
                if (!iContainers.TryGetValue(aContainer, out container) || !container.TryGetValue(aProperty, out value))
                    return false;
            }
            aValue = (value == null || value is V) ? (V)value : (V)Convert.ChangeType(value, typeof(V));
            return true;
        }

        public void SetProperty<V>(T aProperty, V aValue, uint aContainer)
        {
            lock (iContainers)
            {
                Dictionary<T, object> container;
                if (!iContainers.TryGetValue(aContainer, out container))
                    iContainers[aContainer] = container = new Dictionary<T, object>();
                container[aProperty] = aValue;
            }
        }

        /// <summary>
        /// Allocates a new container holding a copy of container 0 and returns its number.
        /// </summary>
        public uint GetPropertyContainer()
        {
            lock (iContainers)
            {
                iLastContainer++;
                iContainers[iLastContainer] = new Dictionary<T, object>(iContainers[0]);
                return iLastContainer;
            }
        }
    }
}
