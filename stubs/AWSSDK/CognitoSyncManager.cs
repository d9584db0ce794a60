// Stand-in for the Amazon Cognito Sync manager types (Amazon.CognitoSync.SyncManager: Record, DatasetMetadata, SyncConflict, DatasetUtils, storage interfaces and exceptions), written from the game's callers.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Amazon.Runtime;

namespace Amazon.CognitoSync
{
    /// <summary>
    /// Empty in this stub, while the SDK's config names the Cognito Sync service for its requests.
    /// </summary>
    public class AmazonCognitoSyncConfig : ClientConfig { }
}

namespace Amazon.CognitoSync.SyncManager
{
    /// <summary>One key of a dataset. A null Value marks a deleted record; IsModified marks a local change not yet pushed.</summary>
    public class Record
    {
        public Record(string key, string value, long syncCount, DateTime? lastModifiedDate, string lastModifiedBy, DateTime? deviceLastModifiedDate, bool modified)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException(nameof(key));
            Key = key;
            Value = value;
            SyncCount = syncCount;
            LastModifiedDate = lastModifiedDate.HasValue ? DatasetUtils.TruncateToSeconds(lastModifiedDate.Value.ToUniversalTime()) : (DateTime?)null;
            LastModifiedBy = lastModifiedBy;
            DeviceLastModifiedDate = deviceLastModifiedDate.HasValue ? DatasetUtils.TruncateToSeconds(deviceLastModifiedDate.Value.ToUniversalTime()) : (DateTime?)null;
            IsModified = modified;
        }

        public string Key { get; }
        public string Value { get; }
        public long SyncCount { get; }
        public DateTime? LastModifiedDate { get; }
        public string LastModifiedBy { get; }
        public DateTime? DeviceLastModifiedDate { get; }
        public bool IsModified { get; }
        public bool IsDeleted => Value == null;

        public override string ToString()
        {
            return string.Format("key:[{0}], value:[{1}], sync_count:[{2}], last_modified_date:[{3}], last_modified_by:[{4}], device_last_modified_date:[{5}], is_modified:[{6}]",
                Key, Value, SyncCount, LastModifiedDate, LastModifiedBy, DeviceLastModifiedDate, IsModified);
        }
    }

    public class DatasetMetadata
    {
        public DatasetMetadata(string datasetName, DateTime? creationDate, DateTime? lastModifiedDate, string lastModifiedBy, long storageSizeBytes, long recordCount)
        {
            DatasetName = datasetName;
            CreationDate = creationDate;
            LastModifiedDate = lastModifiedDate;
            LastModifiedBy = lastModifiedBy;
            StorageSizeBytes = storageSizeBytes;
            RecordCount = recordCount;
        }

        public string DatasetName { get; }
        public DateTime? CreationDate { get; }
        public DateTime? LastModifiedDate { get; }
        public string LastModifiedBy { get; }
        public long StorageSizeBytes { get; }
        public long RecordCount { get; }

        public override string ToString()
        {
            return string.Format("DatasetName:[{0}], CreationDate:[{1}], LastModifiedDate:[{2}], LastModifiedBy:[{3}], StorageSizeBytes:[{4}], RecordCount:[{5}]",
                DatasetName, CreationDate, LastModifiedDate, LastModifiedBy, StorageSizeBytes, RecordCount);
        }
    }

    /// <summary>A key changed both locally and remotely since the last sync.</summary>
    public class SyncConflict
    {
        public SyncConflict(Record remoteRecord, Record localRecord)
        {
            // Only both records being null is refused here, and a null remote record later
            // resolves with sync count 0. The SDK's SyncConflict throws ArgumentException when
            // either record is null.
            if (remoteRecord == null && localRecord == null) throw new ArgumentNullException(nameof(remoteRecord));
            RemoteRecord = remoteRecord;
            LocalRecord = localRecord;
            Key = remoteRecord != null ? remoteRecord.Key : localRecord.Key;
        }

        public string Key { get; }
        public Record RemoteRecord { get; }
        public Record LocalRecord { get; }

        private long RemoteSyncCount => RemoteRecord == null ? 0 : RemoteRecord.SyncCount;

        /// <summary>Takes the remote record as it is; nothing is left to push.</summary>
        public Record ResolveWithRemoteRecord()
        {
            return new Record(Key, RemoteRecord == null ? null : RemoteRecord.Value, RemoteSyncCount,
                RemoteRecord == null ? null : RemoteRecord.LastModifiedDate, RemoteRecord == null ? null : RemoteRecord.LastModifiedBy,
                RemoteRecord == null ? null : RemoteRecord.DeviceLastModifiedDate, false);
        }

        /// <summary>Keeps the local value, on top of the remote sync count, so the next push overwrites the remote one.</summary>
        public Record ResolveWithLocalRecord()
        {
            return new Record(Key, LocalRecord == null ? null : LocalRecord.Value, RemoteSyncCount,
                RemoteRecord == null ? null : RemoteRecord.LastModifiedDate, RemoteRecord == null ? null : RemoteRecord.LastModifiedBy,
                LocalRecord == null ? null : LocalRecord.DeviceLastModifiedDate, true);
        }

        /// <summary>A new value, on top of the remote sync count, to be pushed.</summary>
        public Record ResolveWithValue(string newValue)
        {
            return new Record(Key, newValue, RemoteSyncCount,
                RemoteRecord == null ? null : RemoteRecord.LastModifiedDate, RemoteRecord == null ? null : RemoteRecord.LastModifiedBy,
                DateTime.UtcNow, true);
        }
    }

    public static class DatasetUtils
    {
        /// <summary>The identity id under which data is kept before the player has an identity.</summary>
        public const string UNKNOWN_IDENTITY_ID = "unknown";

        private static readonly Regex DatasetNamePattern = new Regex("^[a-zA-Z0-9_.:-]{1,128}$");

        public static void ValidateDatasetName(string datasetName)
        {
            if (datasetName == null || !DatasetNamePattern.IsMatch(datasetName))
                throw new ArgumentException("Invalid dataset name: " + datasetName);
        }

        public static void ValidateRecordKey(string key)
        {
            if (string.IsNullOrEmpty(key) || Encoding.UTF8.GetByteCount(key) > 1024)
                throw new ArgumentException("Invalid record key: " + key);
        }

        /// <summary>Bytes of key plus value in UTF-8; a deleted record counts its key only.</summary>
        public static long ComputeRecordSize(Record record)
        {
            if (record == null) return 0;
            return Encoding.UTF8.GetByteCount(record.Key) + (record.Value == null ? 0 : Encoding.UTF8.GetByteCount(record.Value));
        }

        public static DateTime TruncateToSeconds(DateTime date)
        {
            return new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerSecond, date.Kind);
        }
    }

    /// <summary>What the remote store answered for "changes since sync count N".</summary>
    public class DatasetUpdates
    {
        public DatasetUpdates(string datasetName, List<Record> records, long syncCount, string syncSessionToken, bool exists, bool deleted, List<string> mergedDatasetNameList)
        {
            DatasetName = datasetName;
            Records = records ?? new List<Record>();
            SyncCount = syncCount;
            SyncSessionToken = syncSessionToken;
            Exists = exists;
            Deleted = deleted;
            MergedDatasetNameList = mergedDatasetNameList ?? new List<string>();
        }

        public string DatasetName { get; }
        public List<Record> Records { get; }
        public long SyncCount { get; }
        public string SyncSessionToken { get; }
        public bool Exists { get; }
        public bool Deleted { get; }
        public List<string> MergedDatasetNameList { get; }
    }

    /// <summary>The remote side of a sync (blocking calls, made off the main thread).</summary>
    public interface IRemoteDataStorage
    {
        List<DatasetMetadata> GetDatasetMetadata();
        DatasetMetadata GetDatasetMetadata(string datasetName);
        DatasetUpdates ListUpdates(string datasetName, long lastSyncCount);
        List<Record> PutRecords(string datasetName, List<Record> records, string syncSessionToken);
        void DeleteDataset(string datasetName);
    }

    public class SyncManagerException : Exception
    {
        public SyncManagerException(string message) : base(message) { }
        public SyncManagerException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class DataStorageException : SyncManagerException
    {
        public DataStorageException(string message) : base(message) { }
        public DataStorageException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>The remote copy changed since the sync count a push was based on.</summary>
    public class DataConflictException : DataStorageException
    {
        public DataConflictException(string message) : base(message) { }
        public DataConflictException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class DatasetNotFoundException : DataStorageException
    {
        public DatasetNotFoundException(string message) : base(message) { }
        public DatasetNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class NetworkException : SyncManagerException
    {
        public NetworkException(string message) : base(message) { }
        public NetworkException(string message, Exception innerException) : base(message, innerException) { }
    }
}
