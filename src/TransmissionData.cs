/*
 * Describes one data transmission: which client sends it, how it is configured, and the payload
 * units it carries. A TransmissionConfiguration gives the schema, data classification, priority
 * and thumbprint. Each PayloadUnit pairs a datatype's items with a status, which is serialized as
 * its type name and rebuilt from that name when first read. TransmissionData copies the units and
 * any custom metadata into its own collections. TransmissionDataUnit adds an identifier and
 * creation time by passing an existing TransmissionData back through the same base constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Newtonsoft.Json;

namespace Torritix.TechHub.Common
{
    [Serializable]
    public record TransmissionConfiguration
    {
        [JsonConstructor]
        public TransmissionConfiguration(int schemaId, int schemaVersion, int dataClassificationId, Priority priority,
            byte[] thumbprint)
        {
            SchemaId = schemaId;
            SchemaVersion = schemaVersion;
            DataClassificationId = dataClassificationId;
            Priority = priority;
            Thumbprint = thumbprint;
        }

        public int SchemaId { get; }

        public int SchemaVersion { get; }

        public int DataClassificationId { get; }

        public Priority Priority { get; }

        /// <summary>
        /// The compiler-generated record equality compares this array by reference, so two
        /// configurations holding equal bytes in different arrays are not equal.
        /// </summary>
        public byte[] Thumbprint { get; }

        /// <summary>
        /// Sealed and written by hand so the thumbprint prints as hyphenated hex pairs such as
        /// "0A-1B". BitConverter.ToString throws when Thumbprint is null.
        /// </summary>
        public sealed override string ToString()
        {
            return $"{nameof(TransmissionConfiguration)} " +
                   $"{{ {nameof(SchemaId)} = {SchemaId}, {nameof(SchemaVersion)} = {SchemaVersion}, " +
                   $"{nameof(DataClassificationId)} = {DataClassificationId}, {nameof(Priority)} = {Priority}, " +
                   $"{nameof(Thumbprint)} = {BitConverter.ToString(Thumbprint)} }}";
        }
    }

    [Serializable]
    public class PayloadUnit
    {
        [JsonConstructor]
        public PayloadUnit(DatatypeId datatypeId, IEnumerable<IDatatypeItem> content)
        {
            DatatypeId = datatypeId;
            // Copies the content into a list, so later changes to the source sequence do not
            // affect the unit.
            Content = content.ToList();
        }

        public DatatypeId DatatypeId { get; }

        public IReadOnlyList<IDatatypeItem> Content { get; }

        /// <summary>
        /// The only form of the status that is serialized; Status itself is ignored by JSON and
        /// rebuilt from this name.
        /// </summary>
        [JsonProperty("StatusName")]
        private string _statusName = null!;

        [JsonIgnore]
        private PayloadStatus _actualStatus;

        [JsonIgnore]
        public PayloadStatus Status
        {
            get
            {
                // Returns the status set through init or parsed by an earlier read, so the name is
                // parsed at most once.
                if (_actualStatus != null)
                {
                    return _actualStatus;
                }

                // Only the three nested type names are recognised. An unknown name, or a name that
                // was never set, throws ArgumentException instead of returning null.
                _actualStatus = _statusName switch
                {
                    nameof(Success) => new Success(),
                    nameof(NotApplicable) => new NotApplicable(),
                    nameof(Failure) => new Failure(),
                    _ => throw new ArgumentException("Cannot interpret status value " + _statusName)
                };

                return _actualStatus;
            }
            init
            {
                // Stores the type name, which is what PayloadStatus.ToString returns, so the
                // getter can map it back to the same type after deserialization.
                ArgumentNullException.ThrowIfNull(value);
                _statusName = value.ToString() ?? throw new InvalidOperationException(
                    $"{value}.{nameof(ToString)}() returns null");
                _actualStatus = value;
            }
        }

        /// <summary>
        /// Statuses carry no data: two statuses are equal, and hash alike, exactly when they are of
        /// the same concrete type.
        /// </summary>
        public abstract class PayloadStatus : IEquatable<PayloadStatus>
        {
            public sealed override string ToString()
                => GetType().Name;

            public abstract bool Equals(PayloadStatus? other);

            public override bool Equals(object? obj) => Equals(obj as PayloadStatus);

            public override int GetHashCode() => GetType().GetHashCode();
        }

        [Serializable]
        public class Success : PayloadStatus
        {
            [JsonConstructor]
            public Success()
            {
            }

            public override bool Equals(PayloadStatus other) => other is Success;
        }

        [Serializable]
        public class NotApplicable : PayloadStatus
        {
            [JsonConstructor]
            public NotApplicable()
            {
            }

            public override bool Equals(PayloadStatus other) => other is NotApplicable;
        }

        [Serializable]
        public class Failure : PayloadStatus
        {
            [JsonConstructor]
            public Failure()
            {
            }

            public override bool Equals(PayloadStatus other) => other is Failure;
        }
    }

    [Serializable]
    public class TransmissionData
    {
        public TransmissionData(ClientInformation clientInfo, TransmissionConfiguration configuration,
            IEnumerable<PayloadUnit> payloadUnits)
            : this(clientInfo, configuration, payloadUnits, null)
        {
        }

        [JsonConstructor]
        public TransmissionData(ClientInformation clientInfo, TransmissionConfiguration configuration,
            IEnumerable<PayloadUnit> payloadUnits, Dictionary<string, string> customPayloadMetadata)
        {
            // Reading Status on each unit parses its stored name, so a unit with an unrecognised
            // status name makes this constructor throw ArgumentException.
            var invalidItem = payloadUnits.FirstOrDefault(x => x.Status == null);
            if (invalidItem != null)
            {
                throw new InvalidOperationException(
                    $"{nameof(PayloadUnit)} for {invalidItem.DatatypeId} must not be null");
            }

            ClientInfo = clientInfo;
            Configuration = configuration;
            // Copying the units here means a lazy source sequence is not re-enumerated each time
            // PayloadUnits is read.
            PayloadUnits = payloadUnits.ToList();

            // When no metadata is given, CustomPayloadMetadata stays null; otherwise it holds a
            // copy of the caller's dictionary.
            if (customPayloadMetadata is not null)
            {
                CustomPayloadMetadata = new Dictionary<string, string>(customPayloadMetadata);
            }
        }

        public ClientInformation ClientInfo { get; }

        public TransmissionConfiguration Configuration { get; }

        public IEnumerable<PayloadUnit> PayloadUnits { get; }

        public Dictionary<string, string> CustomPayloadMetadata { get; }
    }

    /// <summary>
    /// Runs the base constructor again, so the payload status check is repeated and the units and
    /// metadata are copied again.
    /// </summary>
    public class TransmissionDataUnit : TransmissionData
    {
        public TransmissionDataUnit(TransmissionData data, TransmissionId id, DateTimeOffset creationTime) : base(
            data.ClientInfo, data.Configuration, data.PayloadUnits, data.CustomPayloadMetadata)
        {
            Id = id;
            CreationTime = creationTime;
        }

        public TransmissionId Id { get; init; }
        public DateTimeOffset CreationTime { get; init; }
    }

    [Serializable]
    public class ClientInformation
    {
        [JsonConstructor]
        public ClientInformation(ClientAppId clientAppId, string applicationName, string applicationVersion)
        {
            ClientAppId = clientAppId;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }

        public ClientAppId ClientAppId { get; }

        public string ApplicationName { get; }

        public string ApplicationVersion { get; }
    }
}
