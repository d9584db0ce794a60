// Stand-in for the Cognito Sync local cache (Amazon.CognitoSync.SyncManager.Internal.SQLiteLocalStorage): keeps datasets and records in the SQLite file aws_cognito_sync.db under the persistent data path, in the tables and columns the game's SQLiteLocalStorageReader reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;
using UnityEngine;

namespace Amazon.CognitoSync.SyncManager.Internal
{
    /// <summary>
    /// Timestamps are stored as UTC tick strings; a dataset row with last_sync_count -1 is one deleted locally
    /// and not yet deleted remotely.
    /// </summary>
    public class SQLiteLocalStorage : IDisposable
    {
        public const string DatabaseFileName = "aws_cognito_sync.db";

        private static readonly object sqliteLock = new object();

        private const string DatasetColumnList = "identity_id, dataset_name, creation_timestamp, last_modified_timestamp, last_modified_by, storage_size_bytes, record_count, last_sync_count, last_sync_timestamp, last_sync_result";
        private const string RecordColumnList = "identity_id, dataset_name, key, value, sync_count, last_modified_timestamp, last_modified_by, device_last_modified_timestamp, modified";

        private SqliteConnection connection;

        public SQLiteLocalStorage() : this(Path.Combine(Application.persistentDataPath, DatabaseFileName)) { }

        public SQLiteLocalStorage(string filePath)
        {
            FilePath = filePath;
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            lock (sqliteLock)
            {
                connection = new SqliteConnection("URI=file:" + filePath);
                connection.Open();
                Execute("CREATE TABLE IF NOT EXISTS datasets (" +
                        "identity_id TEXT NOT NULL, dataset_name TEXT NOT NULL, creation_timestamp TEXT DEFAULT '0', " +
                        "last_modified_timestamp TEXT DEFAULT '0', last_modified_by TEXT, storage_size_bytes INTEGER DEFAULT 0, " +
                        "record_count INTEGER DEFAULT 0, last_sync_count INTEGER NOT NULL DEFAULT 0, last_sync_timestamp TEXT DEFAULT '0', " +
                        "last_sync_result TEXT, UNIQUE (identity_id, dataset_name))");
                Execute("CREATE TABLE IF NOT EXISTS records (" +
                        "identity_id TEXT NOT NULL, dataset_name TEXT NOT NULL, key TEXT NOT NULL, value TEXT, " +
                        "sync_count INTEGER NOT NULL DEFAULT 0, last_modified_timestamp TEXT DEFAULT '0', last_modified_by TEXT, " +
                        "device_last_modified_timestamp TEXT DEFAULT '0', modified INTEGER NOT NULL DEFAULT 1, " +
                        "UNIQUE (identity_id, dataset_name, key))");
            }
        }

        public string FilePath { get; }

        // ---- datasets -------------------------------------------------------------------------

        /// <summary>Adds the dataset row if it is missing; an existing dataset is left as it is.</summary>
        public void CreateDataset(string identityId, string datasetName)
        {
            lock (sqliteLock)
            {
                string now = Ticks(DateTime.UtcNow);
                Execute("INSERT OR IGNORE INTO datasets (" + DatasetColumnList + ") VALUES (@identityId, @datasetName, @now, @now, @identityId, 0, 0, 0, '0', NULL)",
                    "@identityId", identityId, "@datasetName", datasetName, "@now", now);
            }
        }

        /// <summary>Datasets of an identity, deleted ones left out.</summary>
        public List<DatasetMetadata> GetDatasetMetadata(string identityId)
        {
            lock (sqliteLock)
            {
                var result = new List<DatasetMetadata>();
                using (var cmd = Command("SELECT " + DatasetColumnList + " FROM datasets WHERE identity_id = @identityId AND last_sync_count <> -1 ORDER BY dataset_name",
                           "@identityId", identityId))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) result.Add(MetadataFromReader(reader));
                }
                return result;
            }
        }

        /// <summary>Null when the dataset is missing or deleted.</summary>
        public DatasetMetadata GetDatasetMetadata(string identityId, string datasetName)
        {
            lock (sqliteLock)
            {
                using (var cmd = Command("SELECT " + DatasetColumnList + " FROM datasets WHERE identity_id = @identityId AND dataset_name = @datasetName AND last_sync_count <> -1",
                           "@identityId", identityId, "@datasetName", datasetName))
                using (var reader = cmd.ExecuteReader())
                {
                    return reader.Read() ? MetadataFromReader(reader) : null;
                }
            }
        }

        /// <summary>The sync count of the last successful sync; 0 for a new or missing dataset, -1 for one deleted locally.</summary>
        public long GetLastSyncCount(string identityId, string datasetName)
        {
            lock (sqliteLock)
            {
                object v = Scalar("SELECT last_sync_count FROM datasets WHERE identity_id = @identityId AND dataset_name = @datasetName",
                    "@identityId", identityId, "@datasetName", datasetName);
                return v == null || v is DBNull ? 0 : Convert.ToInt64(v, CultureInfo.InvariantCulture);
            }
        }

        public void UpdateLastSyncCount(string identityId, string datasetName, long lastSyncCount)
        {
            lock (sqliteLock)
            {
                Execute("UPDATE datasets SET last_sync_count = @count, last_sync_timestamp = @now WHERE identity_id = @identityId AND dataset_name = @datasetName",
                    "@count", lastSyncCount, "@now", Ticks(DateTime.UtcNow), "@identityId", identityId, "@datasetName", datasetName);
            }
        }

        /// <summary>Drops the records and marks the dataset deleted (last_sync_count -1) until the deletion is synced.</summary>
        public void DeleteDataset(string identityId, string datasetName)
        {
            lock (sqliteLock)
            {
                Execute("DELETE FROM records WHERE identity_id = @identityId AND dataset_name = @datasetName",
                    "@identityId", identityId, "@datasetName", datasetName);
                Execute("UPDATE datasets SET last_sync_count = -1, record_count = 0, storage_size_bytes = 0, last_modified_timestamp = @now WHERE identity_id = @identityId AND dataset_name = @datasetName",
                    "@now", Ticks(DateTime.UtcNow), "@identityId", identityId, "@datasetName", datasetName);
            }
        }

        /// <summary>Removes the dataset and its records completely.</summary>
        public void PurgeDataset(string identityId, string datasetName)
        {
            lock (sqliteLock)
            {
                Execute("DELETE FROM records WHERE identity_id = @identityId AND dataset_name = @datasetName",
                    "@identityId", identityId, "@datasetName", datasetName);
                Execute("DELETE FROM datasets WHERE identity_id = @identityId AND dataset_name = @datasetName",
                    "@identityId", identityId, "@datasetName", datasetName);
            }
        }

        /// <summary>Moves every dataset and record of oldIdentityId to newIdentityId (throws if the new id already has a dataset of the same name).</summary>
        public void ChangeIdentityId(string oldIdentityId, string newIdentityId)
        {
            lock (sqliteLock)
            {
                using (var tx = connection.BeginTransaction())
                {
                    Execute("UPDATE datasets SET identity_id = @newId WHERE identity_id = @oldId", "@newId", newIdentityId, "@oldId", oldIdentityId);
                    Execute("UPDATE records SET identity_id = @newId WHERE identity_id = @oldId", "@newId", newIdentityId, "@oldId", oldIdentityId);
                    tx.Commit();
                }
            }
        }

        /// <summary>Deletes every dataset and record of every identity.</summary>
        public void WipeData()
        {
            lock (sqliteLock)
            {
                Execute("DELETE FROM records");
                Execute("DELETE FROM datasets");
            }
        }

        // ---- records --------------------------------------------------------------------------

        public Record GetRecord(string identityId, string datasetName, string key)
        {
            lock (sqliteLock)
            {
                using (var cmd = Command("SELECT " + RecordColumnList + " FROM records WHERE identity_id = @identityId AND dataset_name = @datasetName AND key = @key",
                           "@identityId", identityId, "@datasetName", datasetName, "@key", key))
                using (var reader = cmd.ExecuteReader())
                {
                    return reader.Read() ? RecordFromReader(reader) : null;
                }
            }
        }

        /// <summary>All records of the dataset, deleted ones included, by key.</summary>
        public List<Record> GetRecords(string identityId, string datasetName)
        {
            return QueryRecords("identity_id = @identityId AND dataset_name = @datasetName", identityId, datasetName);
        }

        /// <summary>Local changes not yet pushed.</summary>
        public List<Record> GetModifiedRecords(string identityId, string datasetName)
        {
            return QueryRecords("identity_id = @identityId AND dataset_name = @datasetName AND modified = 1", identityId, datasetName);
        }

        /// <summary>Null when the key is missing or deleted.</summary>
        public string GetValue(string identityId, string datasetName, string key)
        {
            var record = GetRecord(identityId, datasetName, key);
            return record == null ? null : record.Value;
        }

        /// <summary>A local change: stores the value (null deletes) as modified. Writing the current value again changes nothing.</summary>
        public void PutValue(string identityId, string datasetName, string key, string value)
        {
            lock (sqliteLock)
            {
                Record existing = GetRecord(identityId, datasetName, key);
                if (existing != null && string.Equals(existing.Value, value, StringComparison.Ordinal)) return;
                if (existing == null && value == null) return;
                DateTime now = DateTime.UtcNow;
                Record record = new Record(key, value, existing == null ? 0 : existing.SyncCount, now, existing == null ? string.Empty : existing.LastModifiedBy, now, true);
                using (var tx = connection.BeginTransaction())
                {
                    Upsert(identityId, datasetName, record);
                    UpdateDatasetSummary(identityId, datasetName);
                    tx.Commit();
                }
            }
        }

        /// <summary>Active (not deleted) values by key.</summary>
        public Dictionary<string, string> GetValueMap(string identityId, string datasetName)
        {
            var map = new Dictionary<string, string>();
            foreach (var record in GetRecords(identityId, datasetName))
            {
                if (!record.IsDeleted) map[record.Key] = record.Value;
            }
            return map;
        }

        /// <summary>Stores the records as they are (with their own modified flags).</summary>
        public void PutRecords(string identityId, string datasetName, List<Record> records)
        {
            lock (sqliteLock)
            {
                CreateDataset(identityId, datasetName);
                using (var tx = connection.BeginTransaction())
                {
                    foreach (var record in records) Upsert(identityId, datasetName, record);
                    UpdateDatasetSummary(identityId, datasetName);
                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Stores the records the remote store returned after a push. A record is replaced only if the local
        /// record still holds the value that was pushed; one changed meanwhile stays modified and only takes
        /// the new sync count, so it is pushed on the next sync.
        /// </summary>
        public void ConditionallyPutRecords(string identityId, string datasetName, List<Record> records, List<Record> localRecords)
        {
            lock (sqliteLock)
            {
                var pushed = new Dictionary<string, Record>();
                foreach (var r in localRecords) pushed[r.Key] = r;

                using (var tx = connection.BeginTransaction())
                {
                    foreach (var record in records)
                    {
                        Record current = GetRecord(identityId, datasetName, record.Key);
                        Record wasPushed;
                        pushed.TryGetValue(record.Key, out wasPushed);
                        bool unchanged = current == null || wasPushed == null || string.Equals(current.Value, wasPushed.Value, StringComparison.Ordinal);
                        if (unchanged)
                        {
                            Upsert(identityId, datasetName, new Record(record.Key, record.Value, record.SyncCount, record.LastModifiedDate, record.LastModifiedBy, record.DeviceLastModifiedDate, false));
                        }
                        else
                        {
                            Upsert(identityId, datasetName, new Record(current.Key, current.Value, record.SyncCount, current.LastModifiedDate, current.LastModifiedBy, current.DeviceLastModifiedDate, true));
                        }
                    }
                    UpdateDatasetSummary(identityId, datasetName);
                    tx.Commit();
                }
            }
        }

        public void Dispose()
        {
            lock (sqliteLock)
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                    connection = null;
                }
            }
        }

        // ---- helpers --------------------------------------------------------------------------

        private List<Record> QueryRecords(string where, string identityId, string datasetName)
        {
            lock (sqliteLock)
            {
                var result = new List<Record>();
                using (var cmd = Command("SELECT " + RecordColumnList + " FROM records WHERE " + where + " ORDER BY key",
                           "@identityId", identityId, "@datasetName", datasetName))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) result.Add(RecordFromReader(reader));
                }
                return result;
            }
        }

        private void Upsert(string identityId, string datasetName, Record record)
        {
            Execute("INSERT OR REPLACE INTO records (" + RecordColumnList + ") VALUES (@identityId, @datasetName, @key, @value, @syncCount, @lastModified, @lastModifiedBy, @deviceLastModified, @modified)",
                "@identityId", identityId, "@datasetName", datasetName, "@key", record.Key, "@value", (object)record.Value ?? DBNull.Value,
                "@syncCount", record.SyncCount, "@lastModified", Ticks(record.LastModifiedDate ?? DateTime.UtcNow),
                "@lastModifiedBy", (object)record.LastModifiedBy ?? DBNull.Value,
                "@deviceLastModified", Ticks(record.DeviceLastModifiedDate ?? DateTime.UtcNow), "@modified", record.IsModified ? 1 : 0);
        }

        /// <summary>Recounts record_count and storage_size_bytes (active records only) and stamps the change.</summary>
        private void UpdateDatasetSummary(string identityId, string datasetName)
        {
            long count = 0, size = 0;
            foreach (var record in GetRecords(identityId, datasetName))
            {
                if (record.IsDeleted) continue;
                count++;
                size += DatasetUtils.ComputeRecordSize(record);
            }
            Execute("UPDATE datasets SET record_count = @count, storage_size_bytes = @size, last_modified_timestamp = @now WHERE identity_id = @identityId AND dataset_name = @datasetName",
                "@count", count, "@size", size, "@now", Ticks(DateTime.UtcNow), "@identityId", identityId, "@datasetName", datasetName);
        }

        private static Record RecordFromReader(SqliteDataReader reader)
        {
            return new Record(
                reader.GetString(2),
                reader.IsDBNull(3) ? null : reader.GetString(3),
                reader.GetInt64(4),
                FromTicks(reader.GetString(5)),
                reader.IsDBNull(6) ? string.Empty : reader.GetString(6),
                FromTicks(reader.GetString(7)),
                reader.GetInt32(8) == 1);
        }

        private static DatasetMetadata MetadataFromReader(SqliteDataReader reader)
        {
            return new DatasetMetadata(
                reader.GetString(1),
                FromTicks(reader.GetString(2)),
                FromTicks(reader.GetString(3)),
                reader.IsDBNull(4) ? string.Empty : reader.GetString(4),
                reader.GetInt64(5),
                reader.GetInt64(6));
        }

        private static string Ticks(DateTime date)
        {
            return date.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture);
        }

        private static DateTime FromTicks(string ticks)
        {
            return new DateTime(long.Parse(ticks, CultureInfo.InvariantCulture), DateTimeKind.Utc);
        }

        private SqliteCommand Command(string sql, params object[] nameValuePairs)
        {
            if (connection == null) throw new ObjectDisposedException(nameof(SQLiteLocalStorage));
            var cmd = new SqliteCommand(sql, connection);
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                cmd.Parameters.Add(new SqliteParameter((string)nameValuePairs[i], nameValuePairs[i + 1] ?? DBNull.Value));
            return cmd;
        }

        private void Execute(string sql, params object[] nameValuePairs)
        {
            using (var cmd = Command(sql, nameValuePairs)) cmd.ExecuteNonQuery();
        }

        private object Scalar(string sql, params object[] nameValuePairs)
        {
            using (var cmd = Command(sql, nameValuePairs)) return cmd.ExecuteScalar();
        }
    }
}
