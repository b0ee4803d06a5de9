/*
 * Reads and writes DateTime values in a PersistentStore by key, logging any store exception and
 * swallowing it so neither method throws from store access.
 */
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    public class DateTimePersistentStore
    {
        private readonly IDtpLog _log;
        private readonly PersistentStore _persistentStore;
        private const string DateTimePersistentStoreErrorMsg = "Exception occurs in DateTimePersistentStore";
        public DateTimePersistentStore(IDtpLog log, PersistentStore persistentStore) {
            _log = log;
            _persistentStore = persistentStore;
        }

        public DateTime GetTimeInfo(string key)
        {
            try
            {
                if (_persistentStore.ContainsKey(key))
                {
                    // The value is read only after ContainsKey succeeds; a missing key or a failed
                    // read both fall through to default(DateTime), which is DateTime.MinValue, so
                    // callers cannot tell them from a stored MinValue.
                    var timeInfo = _persistentStore.GetValue<DateTime>(key);
                    _log.Trace($"{nameof(GetTimeInfo)}: Last collecting time is {timeInfo}");
                    return timeInfo;
                }
            }
            catch (Exception ex)
            {
                _log.Error(DateTimePersistentStoreErrorMsg)?.Debug(ex, $"Accessing {key} from persistent store.");
            }
            return default(DateTime);
        }

        public void SetTimeInfo(string key, DateTime timeInfo)
        {
            try
            {
                // An existing entry is removed first, so SetValue writes to a key that is absent.
                if (_persistentStore.ContainsKey(key))
                {
                    _persistentStore.Remove(key);
                }
                // A false result is only traced; the caller gets no sign that the value was not
                // stored.
                if (!_persistentStore.SetValue(key, timeInfo))
                {
                    _log.Trace($"{nameof(SetTimeInfo)}: Failed to set value of {key} to persistent store.");
                }
            }
            catch (Exception ex)
            {
                _log.Error(DateTimePersistentStoreErrorMsg)?.Debug(ex, $"Accessing {key} from persistent store.");
            }
        }
    }
}
