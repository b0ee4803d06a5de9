/*
 * Holds one custom alert request: the client app, datatype and item it targets, its parameters, an
 * identifier, when it was received and how long it lives. The public constructor is for new
 * requests: it stamps the current UTC time, keeps the generated identifier and validates the
 * parameters object. The two static Create overloads rebuild a request with a known identifier and
 * receive time, taking the parameters either as an object or as a raw string, and validate
 * whichever form was given. The JSON constructor assigns every value as given and runs no
 * validation.
 */
using System;
using System.Threading;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Newtonsoft.Json;

namespace Torritix.TechHub.Common;

public class CustomAlertRequestData : ICustomAlertRequest
{
    /// <summary>
    /// Backing field for Duration, so that the setter can reject negative lifetimes before they are
    /// stored.
    /// </summary>
    private TimeSpan _duration;

    /// <summary>
    /// RequestId is not a parameter here, so the property initializer's generated identifier is
    /// kept.
    /// </summary>
    public CustomAlertRequestData(ClientAppId clientAppId, DatatypeId datatypeId,
        ItemId itemId, IAlertParameters parameters, TimeSpan duration)
    {
        ClientAppId = clientAppId;
        DatatypeId = datatypeId;
        ItemId = itemId;
        Parameters = parameters;
        Received = DateTimeOffset.UtcNow;
        Duration = duration;

        Validate(validateRequestParameters: true);
    }

    /// <summary>
    /// Used by the string Create overload; Parameters stays unset, so validation checks
    /// ParametersString instead.
    /// </summary>
    private CustomAlertRequestData(ClientAppId clientAppId, DatatypeId datatypeId,
        ItemId itemId, string parameters, CustomAlertRequestId requestId, DateTimeOffset received, TimeSpan duration)
    {
        ClientAppId = clientAppId;
        DatatypeId = datatypeId;
        ItemId = itemId;
        ParametersString = parameters;
        RequestId = requestId;
        Received = received;
        Duration = duration;

        Validate(validateRequestParameters: false);
    }

    private CustomAlertRequestData(ClientAppId clientAppId, DatatypeId datatypeId,
        ItemId itemId, IAlertParameters parameters, CustomAlertRequestId requestId, DateTimeOffset received,
        TimeSpan duration)
    {
        ClientAppId = clientAppId;
        DatatypeId = datatypeId;
        ItemId = itemId;
        Parameters = parameters;
        RequestId = requestId;
        Received = received;
        Duration = duration;

        Validate(validateRequestParameters: true);
    }

    /// <summary>
    /// Runs no Validate, so a deserialized request may carry values the other constructors would
    /// reject, such as a zero Duration.
    /// </summary>
    [JsonConstructor]
    private CustomAlertRequestData(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId,
        IAlertParameters parameters, string parametersString, CustomAlertRequestId requestId, DateTimeOffset received,
        TimeSpan duration)
    {
        ClientAppId = clientAppId;
        DatatypeId = datatypeId;
        ItemId = itemId;
        Parameters = parameters;
        ParametersString = parametersString;
        RequestId = requestId;
        Received = received;
        Duration = duration;
    }

    public ClientAppId ClientAppId { get; init; }

    public DatatypeId DatatypeId { get; init; }

    public ItemId ItemId { get; init; }

    /// <summary>
    /// The initializer runs before any constructor body, so each private constructor overwrites
    /// this generated identifier with the one it is passed.
    /// </summary>
    public CustomAlertRequestId RequestId { get; init; } = GuidIdentifier<CustomAlertRequestId>.New();

    public DateTimeOffset Received { get; init; }

    /// <summary>
    /// Gets the time the request expires.
    /// </summary>
    /// <value>
    /// The date time in <see cref="DateTimeOffset" /> format.
    /// </value>
    public DateTimeOffset Expires
    {
        get
        {
            // Both sentinels mean "never expires" and map to DateTimeOffset.MaxValue, because
            // adding TimeSpan.MaxValue to Received would fall outside the range DateTimeOffset can
            // hold. Otherwise the expiry is Received plus Duration: received at 10:00 with a
            // 30-minute Duration gives 10:30.
            return Duration == Timeout.InfiniteTimeSpan || Duration == TimeSpan.MaxValue
                ? DateTimeOffset.MaxValue
                : Received.Add(Duration);
        }
    }

    public TimeSpan Duration
    {
        get => _duration;
        set
        {
            // Timeout.InfiniteTimeSpan is -1 ms, itself negative, so it has to be let through
            // explicitly; any other negative value, such as -5 s, throws. Zero passes the setter
            // but is rejected later by Validate.
            if (value != Timeout.InfiniteTimeSpan &&
                value != TimeSpan.MaxValue &&
                value < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException("_duration must be positive.");
            _duration = value;
        }
    }

    public IAlertParameters Parameters { get; init; }

    public string ParametersString { get; init; }

    public static CustomAlertRequestData Create(ClientAppId clientAppId, DatatypeId datatypeId,
        ItemId itemId, IAlertParameters parameters, CustomAlertRequestId requestId, DateTimeOffset received,
        TimeSpan duration)
    {
        return new CustomAlertRequestData(clientAppId, datatypeId, itemId, parameters, requestId, received,
            duration);
    }

    public static CustomAlertRequestData Create(ClientAppId clientAppId, DatatypeId datatypeId,
        ItemId itemId, string parameters, CustomAlertRequestId requestId, DateTimeOffset received, TimeSpan duration)
    {
        return new CustomAlertRequestData(clientAppId, datatypeId, itemId, parameters, requestId, received,
            duration);
    }

    /// <summary>
    /// Called at the end of every constructor except the JSON one, after all properties are
    /// assigned, so that it checks final values.
    /// </summary>
    private void Validate(bool validateRequestParameters)
    {
        ArgumentNullException.ThrowIfNull(ClientAppId, nameof(ClientAppId));
        ArgumentNullException.ThrowIfNull(DatatypeId, nameof(DatatypeId));
        ArgumentNullException.ThrowIfNull(ItemId, nameof(ItemId));
        if (RequestId == null) throw new InvalidOperationException("Failed to assign a value to for the requestId");
        // An unset receive time is rejected, so a rebuilt request must be given its original
        // receive time.
        if (Received == default) throw new ArgumentException(nameof(Received));
        // A zero lifetime is rejected even though the setter accepts it.
        if (Duration == default) throw new ArgumentException(nameof(Duration));

        // The flag chooses which form of the parameters must be present: the object for new
        // requests and the object overload of Create, the string for the string overload. The
        // second argument is fixed text naming that expression, not the value that was checked.
        ArgumentNullException.ThrowIfNull(
            validateRequestParameters ? Parameters : ParametersString,
            nameof(validateRequestParameters) + " ? " + nameof(Parameters) + " : " + nameof(ParametersString));
    }
}
