/*
 * Keeps one timestamped list of datatype items per key and is safe to share between threads.
 * Update stores clones of the items stamped with the current UTC time. Get returns clones of the
 * stored items, but only when the entry is newer than a caller-given maximum age, and it can
 * narrow them to a single item. Because both directions clone, callers never hold references to
 * the cached objects. Both methods log and swallow exceptions, and Get then returns an empty list,
 * so a caller cannot tell a failure from a miss.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common
{
    public sealed class DatatypeCache<TDatatype, TKey>
        : DebugExProperty
        where TDatatype : IDatatypeItem, ICloneable
        where TKey : class
    {
        private const string LogHeader = "CACHE: ";
        private readonly IDtpLog _log;
        /// <summary>
        /// Each key maps to one element that is replaced as a whole, never merged with the previous
        /// element.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, CacheElement> _cache = new();

        public DatatypeCache(IDtpLog log)
            : base(log)
        {
            _log = log;
        }

        public void Update(TKey key, List<TDatatype> items)
        {
            try
            {
                var newElementTimestamp = DateTimeOffset.UtcNow;

                var newElement = new CacheElement(newElementTimestamp,
                    items.Select(o => (TDatatype)o.Clone()).ToList());

                // If an element stored by a concurrent call has a later timestamp than this one,
                // it is kept. An update stamped earlier but arriving later therefore cannot
                // overwrite newer data.
                _cache.AddOrUpdate(key, newElement,
                    (_, prevValue) => prevValue.Timestamp > newElementTimestamp ? prevValue : newElement);
            }
            catch (Exception ex)
            {
                var errorMessage = $"{LogHeader} Unable to cache information for key {key}";

                _log.Error(errorMessage).Trace(ex, errorMessage);
            }
        }

        public List<TDatatype> Get(TKey key, ItemId itemId, TimeSpan maximumAge)
        {
            try
            {
                // A negative maximum age means no age limit: -1 s becomes TimeSpan.MaxValue.
                if (maximumAge.Ticks < 0)
                {
                    maximumAge = TimeSpan.MaxValue;
                }

                // TimeSpan.MaxValue is mapped to the earliest possible time because subtracting it
                // from the current time would be out of range. For a 5 s limit at 12:00:10,
                // minTimestamp is 12:00:05.
                var minTimestamp = maximumAge == TimeSpan.MaxValue
                    ? DateTimeOffset.MinValue
                    : DateTimeOffset.UtcNow - maximumAge;

                if (!_cache.TryGetValue(key, out var cacheElement))
                {
                    _log.Trace($"{LogHeader}datatype {key} not found.");
                    return new List<TDatatype>();
                }

                // With that limit, an element stored at 12:00:03 is too old and yields an empty
                // list.
                if (cacheElement.Timestamp < minTimestamp)
                {
                    _log.Trace(
                        $"{LogHeader}Value for {key} is too old. Maximum age is {maximumAge.TotalMilliseconds} ms.");
                    return new List<TDatatype>();
                }

                if (itemId.IsAll)
                {
                    return cacheElement.Items.Select(o => (TDatatype)o.Clone()).ToList();
                }

                // This query is lazy: FirstOrDefault below runs it to test for a match, and Select
                // runs it again to build the cloned result.
                var subsetOfItems = cacheElement.Items.Where(o => o.ItemId == itemId);

                if (subsetOfItems.FirstOrDefault() is not null)
                {
                    return subsetOfItems.Select(o => (TDatatype)o.Clone()).ToList();
                }

                _log.Trace($"{LogHeader}no matching \"{itemId}\" item found for datatype {key}.");
                return new List<TDatatype>();
            }
            catch (Exception ex)
            {
                var errorMessage = $"{LogHeader}Unable to retrieve information for {key}!";

                _log.Error(errorMessage).Trace(ex, errorMessage);
                return new List<TDatatype>();
            }
        }

        /// <summary>
        /// Pairs the time an entry was stored with the cloned items stored under it.
        /// </summary>
        private record CacheElement(DateTimeOffset Timestamp, List<TDatatype> Items);
    }
}
