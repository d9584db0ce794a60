// Stand-in for the Amazon Cognito Sync web service (Amazon.CognitoSync.AmazonCognitoSyncClient, Amazon.CognitoSync.Model): the "server" is a JSON file under the persistent data path, with the service's sync-count and conflict rules.
using System;
using System.Collections.Generic;
using System.IO;
using Amazon.CognitoSync.Model;
using Amazon.Runtime;
using Newtonsoft.Json;
using UnityEngine;

namespace Amazon.CognitoSync.Model
{
    public enum Operation { Replace, Remove }

    public class Record
    {
        public string Key { get; set; }
        /// <summary>Null for a deleted record.</summary>
        public string Value { get; set; }
        public long SyncCount { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime DeviceLastModifiedDate { get; set; }
    }

    public class RecordPatch
    {
        public Operation Op { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        /// <summary>The sync count the change is based on; it must equal the server's or the patch conflicts.</summary>
        public long SyncCount { get; set; }
        public DateTime DeviceLastModifiedDate { get; set; }
    }

    public class Dataset
    {
        public string IdentityId { get; set; }
        public string DatasetName { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public long DataStorage { get; set; }
        public long NumRecords { get; set; }
    }

    public class ListRecordsRequest : AmazonWebServiceRequest
    {
        public string IdentityPoolId { get; set; }
        public string IdentityId { get; set; }
        public string DatasetName { get; set; }
        public long LastSyncCount { get; set; }
    }

    public class ListRecordsResponse : AmazonWebServiceResponse
    {
        public List<Record> Records { get; set; } = new List<Record>();
        public long DatasetSyncCount { get; set; }
        public string SyncSessionToken { get; set; }
        public bool DatasetExists { get; set; }
        public bool DatasetDeletedAfterRequestedSyncCount { get; set; }
        public List<string> MergedDatasetNames { get; set; } = new List<string>();
        public string LastModifiedBy { get; set; }
    }

    public class UpdateRecordsRequest : AmazonWebServiceRequest
    {
        public string IdentityPoolId { get; set; }
        public string IdentityId { get; set; }
        public string DatasetName { get; set; }
        public string SyncSessionToken { get; set; }
        public string DeviceId { get; set; }
        public List<RecordPatch> RecordPatches { get; set; } = new List<RecordPatch>();
    }

    public class UpdateRecordsResponse : AmazonWebServiceResponse
    {
        public List<Record> Records { get; set; } = new List<Record>();
    }

    public class DeleteDatasetRequest : AmazonWebServiceRequest
    {
        public string IdentityPoolId { get; set; }
        public string IdentityId { get; set; }
        public string DatasetName { get; set; }
    }

    public class DeleteDatasetResponse : AmazonWebServiceResponse
    {
        public Dataset Dataset { get; set; }
    }

    public class DescribeDatasetRequest : AmazonWebServiceRequest
    {
        public string IdentityPoolId { get; set; }
        public string IdentityId { get; set; }
        public string DatasetName { get; set; }
    }

    public class DescribeDatasetResponse : AmazonWebServiceResponse
    {
        public Dataset Dataset { get; set; }
    }

    public class ListDatasetsRequest : AmazonWebServiceRequest
    {
        public string IdentityPoolId { get; set; }
        public string IdentityId { get; set; }
    }

    public class ListDatasetsResponse : AmazonWebServiceResponse
    {
        public List<Dataset> Datasets { get; set; } = new List<Dataset>();
    }

    public class AmazonCognitoSyncException : AmazonServiceException
    {
        public AmazonCognitoSyncException(string message, string errorCode, int statusCode) : base(message, errorCode, statusCode) { }
    }

    public class ResourceConflictException : AmazonCognitoSyncException
    {
        public ResourceConflictException(string message) : base(message, "ResourceConflictException", 409) { }
    }

    public class ResourceNotFoundException : AmazonCognitoSyncException
    {
        public ResourceNotFoundException(string message) : base(message, "ResourceNotFoundException", 404) { }
    }

    public class NotAuthorizedException : AmazonCognitoSyncException
    {
        public NotAuthorizedException(string message) : base(message, "NotAuthorizedException", 403) { }
    }
}

namespace Amazon.CognitoSync
{
    /// <summary>
    /// The sync service. Each dataset (per pool, identity and name) has a sync count that every accepted update
    /// raises by one; updated records take the new count. A patch based on an older count than the record's is
    /// rejected whole with ResourceConflictException. Requests without an identity are NotAuthorized.
    /// Blocking calls: the SDK makes them off the main thread.
    /// </summary>
    public class AmazonCognitoSyncClient : IDisposable
    {
        private static readonly object fileLock = new object();
        private static string remoteStoreFilePath;

        /// <summary>The file that holds the "server" data; default cognito_sync_remote.json under the persistent data path.</summary>
        public static string RemoteStoreFilePath
        {
            get { return remoteStoreFilePath ?? Path.Combine(Application.persistentDataPath, "cognito_sync_remote.json"); }
            set { remoteStoreFilePath = value; }
        }

        private readonly AWSCredentials credentials;
        private readonly AmazonCognitoSyncConfig config;

        /// <summary>
        /// Credentials and config are only stored: no request is signed or sent and no region is
        /// used, unlike the SDK client, which calls the service over the network.
        /// </summary>
        public AmazonCognitoSyncClient(AWSCredentials credentials, AmazonCognitoSyncConfig config)
        {
            this.credentials = credentials;
            this.config = config;
        }

        private class StoredRecord
        {
            public string Value;
            public long SyncCount;
            public DateTime LastModifiedDate;
            public string LastModifiedBy;
            public DateTime DeviceLastModifiedDate;
        }

        private class StoredDataset
        {
            public long SyncCount;
            public bool Deleted;
            public long DeletedAtSyncCount;
            public DateTime CreationDate;
            public DateTime LastModifiedDate;
            public string LastModifiedBy;
            public Dictionary<string, StoredRecord> Records = new Dictionary<string, StoredRecord>();
        }

        /// <summary>
        /// Every changed record comes back in one response, whereas the SDK's ListRecords pages its
        /// results with MaxResults and NextToken, which this request lacks.
        /// </summary>
        public ListRecordsResponse ListRecords(ListRecordsRequest request)
        {
            return WithStore(false, store =>
            {
                StoredDataset ds;
                store.TryGetValue(Id(request.IdentityPoolId, request.IdentityId, request.DatasetName), out ds);
                var response = new ListRecordsResponse { SyncSessionToken = Guid.NewGuid().ToString("N") };
                if (ds == null) return response;
                if (ds.Deleted)
                {
                    response.DatasetDeletedAfterRequestedSyncCount = request.LastSyncCount > 0 && request.LastSyncCount < ds.DeletedAtSyncCount;
                    response.DatasetSyncCount = ds.SyncCount;
                    return response;
                }
                response.DatasetExists = true;
                response.DatasetSyncCount = ds.SyncCount;
                response.LastModifiedBy = ds.LastModifiedBy;
                foreach (var kv in ds.Records)
                {
                    if (kv.Value.SyncCount > request.LastSyncCount) response.Records.Add(ToModel(kv.Key, kv.Value));
                }
                response.Records.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
                return response;
            }, request.IdentityId, request.DatasetName);
        }

        public UpdateRecordsResponse UpdateRecords(UpdateRecordsRequest request)
        {
            if (string.IsNullOrEmpty(request.SyncSessionToken))
                throw new AmazonCognitoSyncException("A sync session token from ListRecords is required", "InvalidParameterException", 400);
            return WithStore(true, store =>
            {
                string id = Id(request.IdentityPoolId, request.IdentityId, request.DatasetName);
                StoredDataset ds;
                if (!store.TryGetValue(id, out ds) || ds.Deleted)
                {
                    long baseCount = ds == null ? 0 : ds.SyncCount;
                    DateTime created = DateTime.UtcNow;
                    ds = new StoredDataset { SyncCount = baseCount, CreationDate = created, LastModifiedDate = created, LastModifiedBy = request.IdentityId };
                    store[id] = ds;
                }

                foreach (var patch in request.RecordPatches)
                {
                    StoredRecord current;
                    long currentCount = ds.Records.TryGetValue(patch.Key, out current) ? current.SyncCount : 0;
                    if (patch.SyncCount != currentCount)
                        throw new ResourceConflictException("Current SyncCount for: " + patch.Key + " is: " + currentCount + " not: " + patch.SyncCount);
                }

                var response = new UpdateRecordsResponse();
                if (request.RecordPatches.Count == 0) return response;

                DateTime now = DateTime.UtcNow;
                ds.SyncCount++;
                ds.LastModifiedDate = now;
                ds.LastModifiedBy = request.IdentityId;
                foreach (var patch in request.RecordPatches)
                {
                    var stored = new StoredRecord
                    {
                        Value = patch.Op == Operation.Remove ? null : patch.Value,
                        SyncCount = ds.SyncCount,
                        LastModifiedDate = now,
                        LastModifiedBy = request.IdentityId,
                        DeviceLastModifiedDate = patch.DeviceLastModifiedDate
                    };
                    ds.Records[patch.Key] = stored;
                    response.Records.Add(ToModel(patch.Key, stored));
                }
                return response;
            }, request.IdentityId, request.DatasetName);
        }

        public DeleteDatasetResponse DeleteDataset(DeleteDatasetRequest request)
        {
            return WithStore(true, store =>
            {
                StoredDataset ds;
                if (!store.TryGetValue(Id(request.IdentityPoolId, request.IdentityId, request.DatasetName), out ds) || ds.Deleted)
                    throw new ResourceNotFoundException("Dataset " + request.DatasetName + " does not exist");
                var described = ToModel(request.IdentityId, request.DatasetName, ds);
                ds.SyncCount++;
                ds.Deleted = true;
                ds.DeletedAtSyncCount = ds.SyncCount;
                ds.Records.Clear();
                ds.LastModifiedDate = DateTime.UtcNow;
                return new DeleteDatasetResponse { Dataset = described };
            }, request.IdentityId, request.DatasetName);
        }

        public DescribeDatasetResponse DescribeDataset(DescribeDatasetRequest request)
        {
            return WithStore(false, store =>
            {
                StoredDataset ds;
                if (!store.TryGetValue(Id(request.IdentityPoolId, request.IdentityId, request.DatasetName), out ds) || ds.Deleted)
                    throw new ResourceNotFoundException("Dataset " + request.DatasetName + " does not exist");
                return new DescribeDatasetResponse { Dataset = ToModel(request.IdentityId, request.DatasetName, ds) };
            }, request.IdentityId, request.DatasetName);
        }

        public ListDatasetsResponse ListDatasets(ListDatasetsRequest request)
        {
            // All datasets come back at once, whereas the SDK's ListDatasets pages with MaxResults
            // and NextToken.
            return WithStore(false, store =>
            {
                var response = new ListDatasetsResponse();
                string prefix = Id(request.IdentityPoolId, request.IdentityId, string.Empty);
                foreach (var kv in store)
                {
                    if (kv.Key.StartsWith(prefix, StringComparison.Ordinal) && !kv.Value.Deleted)
                        response.Datasets.Add(ToModel(request.IdentityId, kv.Key.Substring(prefix.Length), kv.Value));
                }
                response.Datasets.Sort((a, b) => string.CompareOrdinal(a.DatasetName, b.DatasetName));
                return response;
            }, request.IdentityId, "-");
        }

        /// <summary>
        /// Does nothing, while the SDK client releases its HTTP resources here.
        /// </summary>
        public void Dispose() { }

        private static string Id(string poolId, string identityId, string datasetName)
        {
            // A null IdentityPoolId is accepted and filed under an empty pool, whereas the service
            // requires a pool id on every request.
            return (poolId ?? string.Empty) + "|" + identityId + "|" + datasetName;
        }

        private static Model.Record ToModel(string key, StoredRecord r)
        {
            return new Model.Record { Key = key, Value = r.Value, SyncCount = r.SyncCount, LastModifiedDate = r.LastModifiedDate, LastModifiedBy = r.LastModifiedBy, DeviceLastModifiedDate = r.DeviceLastModifiedDate };
        }

        private static Dataset ToModel(string identityId, string datasetName, StoredDataset ds)
        {
            long size = 0, count = 0;
            foreach (var kv in ds.Records)
            {
                if (kv.Value.Value == null) continue;
                count++;
                size += System.Text.Encoding.UTF8.GetByteCount(kv.Key) + System.Text.Encoding.UTF8.GetByteCount(kv.Value.Value);
            }
            return new Dataset { IdentityId = identityId, DatasetName = datasetName, CreationDate = ds.CreationDate, LastModifiedDate = ds.LastModifiedDate, LastModifiedBy = ds.LastModifiedBy, DataStorage = size, NumRecords = count };
        }

        /// <summary>Loads the store, runs the operation under one lock and saves it again when it may have changed.</summary>
        private static T WithStore<T>(bool write, Func<Dictionary<string, StoredDataset>, T> operation, string identityId, string datasetName)
        {
            if (string.IsNullOrEmpty(identityId))
                throw new NotAuthorizedException("Access to Identity '' is forbidden: no identity");
            if (string.IsNullOrEmpty(datasetName))
                throw new AmazonCognitoSyncException("A dataset name is required", "InvalidParameterException", 400);

            // The lock only orders calls within this process. The whole store is read on every
            // call and rewritten on every write, instead of being kept by the service.
            lock (fileLock)
            {
                string path = RemoteStoreFilePath;
                Dictionary<string, StoredDataset> store = null;
                if (File.Exists(path))
                    store = JsonConvert.DeserializeObject<Dictionary<string, StoredDataset>>(File.ReadAllText(path));
                if (store == null) store = new Dictionary<string, StoredDataset>();

                T result = operation(store);

                if (write)
                {
                    string dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    string tmp = path + ".tmp";
                    File.WriteAllText(tmp, JsonConvert.SerializeObject(store, Formatting.Indented));
                    if (File.Exists(path)) File.Delete(path);
                    File.Move(tmp, path);
                }
                return result;
            }
        }
    }
}
