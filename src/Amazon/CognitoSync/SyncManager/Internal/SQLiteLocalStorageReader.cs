/*
 * Reads Cognito Sync records from a SQLite file kept under Unity's persistent data path; the shown
 * code only reads. Each public getter builds a SELECT over the records table with
 * RecordColumns.BuildQuery. A helper then opens a new connection, binds the @parameters in query
 * order with BindData, turns each row into a Record through RecordFromReader, and closes the
 * connection in a finally block. Every public getter takes one static lock shared by all
 * instances, so reads from different threads run one at a time. Timestamps are stored as text
 * holding DateTime tick counts and are read back as UTC.
 */
using Amazon.CognitoSync.SyncManager;
using Amazon.CognitoSync.SyncManager.Internal;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;
using UnityEngine;

#pragma warning disable 612, 618
#pragma warning disable 1591

namespace Amazon.CognitoSync.SyncManager.Internal
{
    public class SQLiteLocalStorageReader : IDisposable
    {
        /// <summary>
        /// Static, so one lock covers every instance. A C# lock is re-entrant for the thread that
        /// holds it, which lets GetValue and GetValueMap call GetRecord and GetRecords while
        /// already inside it.
        /// </summary>
        private static object sqlite_lock = new object();

        /// <summary>
        /// The BuildQuery methods write the table names inline, so renaming these consts does not
        /// change any query.
        /// </summary>
        internal const string TABLE_DATASETS = "datasets";
        internal const string TABLE_RECORDS = "records";

        internal readonly String directoryPath;
        internal readonly String filePath;

        /// <summary>
        /// Holds only the connection of the latest helper call. Each helper replaces it with a new
        /// connection and closes that before returning, and Dispose closes whatever is left here.
        /// </summary>
        private SqliteConnection connection;

        public SQLiteLocalStorageReader(string databaseFilename)
        {
            directoryPath = Application.persistentDataPath;
            filePath = Path.Combine(directoryPath, databaseFilename);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns null both when no row matches and when the row's value column is NULL, so the
        /// result alone does not tell the two apart.
        /// </summary>
        public String GetValue(String identityId, String datasetName, String key)
        {
            lock (sqlite_lock)
            {
                Record record = this.GetRecord(identityId, datasetName, key);
                if (record == null)
                {
                    return null;
                }

                return record.Value;
            }
        }

        /// <summary>
        /// Records whose IsDeleted is true are left out. Dictionary.Add throws ArgumentException on
        /// a repeated key, so two rows with the same key for one identity and dataset would make
        /// this call fail.
        /// </summary>
        public Dictionary<String, String> GetValueMap(String identityId, String datasetName)
        {
            lock (sqlite_lock)
            {
                Dictionary<String, String> map = new Dictionary<String, String>();
                List<Record> records = this.GetRecords(identityId, datasetName);
                foreach (Record record in records)
                {
                    if (!record.IsDeleted) map.Add(record.Key, record.Value);
                }
                return map;
            }
        }

        /// <summary>
        /// Returns the first matching row only, or null when none matches.
        /// </summary>
        public Record GetRecord(String identityId, String datasetName, String key)
        {
            lock (sqlite_lock)
            {
                Record result = null;
                // Each parameter name is followed by a space because BindData finds names only
                // that way. The three values are bound to @identityId, @datasetName and @key in
                // that order.
                String query = RecordColumns.BuildQuery("identity_id = @identityId AND dataset_name = @datasetName AND key = @key ");
                result = GetRecordHelper(query, identityId, datasetName, key);
                return result;
            }
        }

        public List<Record> GetRecords(String identityId, String datasetName)
        {
            lock (sqlite_lock)
            {
                // These parameter names differ from GetRecord's, but binding is by position, so
                // only their order against the two arguments matters.
                String query = RecordColumns.BuildQuery("identity_id = @whereIdentityId AND dataset_name = @whereDatasetName ");
                return GetRecordsHelper(query, identityId, datasetName);
            }
        }

        /// <summary>
        /// Checks only that the file is there, not that it holds the expected tables; Migration
        /// calls this before reading.
        /// </summary>
        public bool DatabaseExists
        {
            get
            {
                return File.Exists(this.filePath);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        private static void BindData(SqliteCommand command, params object[] parameters)
        {
            string queryString = command.CommandText;

            int i = 0;
            foreach (Match m in Regex.Matches(queryString, @"(\@\w+) "))
            {
                // The as-cast gives null for any value that is not a DateTime, including a null
                // parameter, and such values take the else branch unchanged.
                DateTime? dateParameter = parameters[i] as DateTime?;
                if (dateParameter != null)
                {
                    command.Parameters.Add(new SqliteParameter(m.Groups[1].Value, dateParameter.Value.Ticks.ToString(CultureInfo.InvariantCulture.NumberFormat)));
                }
                else
                {
                    command.Parameters.Add(new SqliteParameter(m.Groups[1].Value, parameters[i]));
                }
                i++;
            }
        }

        /// <summary>
        /// Opens its own connection for this one query, so no connection stays open between calls.
        /// Reads at most one row.
        /// </summary>
        internal Record GetRecordHelper(String query, params String[] parameters)
        {
            Record result = null;
            try
            {
                // Mono.Data.Sqlite connection string that points at the database file by path.
                this.connection = new SqliteConnection("URI=file:" + this.filePath);
                this.connection.Open();

                using (SqliteCommand command = new SqliteCommand(this.connection))
                {
                    command.CommandText = query;
                    BindData(command, parameters);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            result = RecordFromReader(reader);
                        }
                    }
                }
            }
            finally
            {
                // Runs even when Open or the query throws, so the exception still reaches the
                // caller after the connection is closed.
                if (this.connection != null)
                {
                    this.connection.Close();
                    this.connection.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns an empty list, never null, when no row matches.
        /// </summary>
        internal List<Record> GetRecordsHelper(String query, params String[] parameters)
        {
            List<Record> result = new List<Record>();
            try
            {
                this.connection = new SqliteConnection("URI=file:" + this.filePath);
                this.connection.Open();

                using (SqliteCommand command = new SqliteCommand(this.connection))
                {
                    command.CommandText = query;
                    BindData(command, parameters);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        // Reads every row in result order, so the list order is whatever order
                        // SQLite returns, since the query has no ORDER BY.
                        while (reader.HasRows && reader.Read())
                            result.Add(RecordFromReader(reader));
                    }
                }
            }
            finally
            {
                if (this.connection != null)
                {
                    this.connection.Close();
                    this.connection.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Column names of the datasets table, in the order BuildQuery selects them. Each *_IDX
        /// field is that column's ordinal in a row read from such a query.
        /// </summary>
        private static class DatasetColumns
        {
            internal const String IDENTITY_ID = "identity_id";
            internal const String DATASET_NAME = "dataset_name";
            internal const String CREATION_TIMESTAMP = "creation_timestamp";
            internal const String LAST_MODIFIED_TIMESTAMP = "last_modified_timestamp";
            internal const String LAST_MODIFIED_BY = "last_modified_by";
            internal const String STORAGE_SIZE_BYTES = "storage_size_bytes";
            internal const String RECORD_COUNT = "record_count";

            internal const String LAST_SYNC_COUNT = "last_sync_count";
            internal const String LAST_SYNC_TIMESTAMP = "last_sync_timestamp";
            internal const String LAST_SYNC_RESULT = "last_sync_result";

            internal static readonly String[] ALL = {
                DatasetColumns.IDENTITY_ID,
                DatasetColumns.DATASET_NAME,
                DatasetColumns.CREATION_TIMESTAMP,
                DatasetColumns.LAST_MODIFIED_TIMESTAMP,
                DatasetColumns.LAST_MODIFIED_BY,
                DatasetColumns.STORAGE_SIZE_BYTES,
                DatasetColumns.RECORD_COUNT,
                DatasetColumns.LAST_SYNC_COUNT,
                DatasetColumns.LAST_SYNC_TIMESTAMP,
                DatasetColumns.LAST_SYNC_RESULT
            };

            /// <summary>
            /// Computed from ALL, so the ordinals follow any reordering of the array. A name
            /// missing from ALL would give -1.
            /// </summary>
            internal static readonly int IDENTITY_ID_IDX = Array.IndexOf(ALL, DatasetColumns.IDENTITY_ID);
            internal static readonly int DATASET_NAME_IDX = Array.IndexOf(ALL, DatasetColumns.DATASET_NAME);
            internal static readonly int CREATION_TIMESTAMP_IDX = Array.IndexOf(ALL, DatasetColumns.CREATION_TIMESTAMP);
            internal static readonly int LAST_MODIFIED_TIMESTAMP_IDX = Array.IndexOf(ALL, DatasetColumns.LAST_MODIFIED_TIMESTAMP);
            internal static readonly int LAST_MODIFIED_BY_IDX = Array.IndexOf(ALL, DatasetColumns.LAST_MODIFIED_BY);
            internal static readonly int STORAGE_SIZE_BYTES_IDX = Array.IndexOf(ALL, DatasetColumns.STORAGE_SIZE_BYTES);
            internal static readonly int RECORD_COUNT_IDX = Array.IndexOf(ALL, DatasetColumns.RECORD_COUNT);
            internal static readonly int LAST_SYNC_COUNT_IDX = Array.IndexOf(ALL, DatasetColumns.LAST_SYNC_COUNT);
            internal static readonly int LAST_SYNC_TIMESTAMP_IDX = Array.IndexOf(ALL, DatasetColumns.LAST_SYNC_TIMESTAMP);
            internal static readonly int LAST_SYNC_RESULT_IDX = Array.IndexOf(ALL, DatasetColumns.LAST_SYNC_RESULT);

            public static String BuildQuery(String conditions)
            {
                String query = "SELECT " + String.Join(",", ALL) + " FROM datasets";
                if (conditions != null && conditions.Trim().Length > 0)
                {
                    query = query + " WHERE " + conditions;
                }
                return query;
            }
        }

        ///////////////////////////////////////////////////////////////////////
        // Record
        ///////////////////////////////////////////////////////////////////////

        private static class RecordColumns
        {
            internal const String IDENTITY_ID = "identity_id";
            internal const String DATASET_NAME = "dataset_name";
            internal const String KEY = "key";
            internal const String VALUE = "value";
            internal const String SYNC_COUNT = "sync_count";
            internal const String LAST_MODIFIED_TIMESTAMP = "last_modified_timestamp";
            internal const String LAST_MODIFIED_BY = "last_modified_by";
            internal const String DEVICE_LAST_MODIFIED_TIMESTAMP = "device_last_modified_timestamp";
            internal const String MODIFIED = "modified";

            /// <summary>
            /// This order is both the SELECT column order and the source of the *_IDX ordinals that
            /// RecordFromReader reads, so the two stay in step when a column is added or moved
            /// here.
            /// </summary>
            internal static readonly String[] ALL = {
                RecordColumns.IDENTITY_ID,
                RecordColumns.DATASET_NAME,
                RecordColumns.KEY,
                RecordColumns.VALUE,
                RecordColumns.SYNC_COUNT,
                RecordColumns.LAST_MODIFIED_TIMESTAMP,
                RecordColumns.LAST_MODIFIED_BY,
                RecordColumns.DEVICE_LAST_MODIFIED_TIMESTAMP,
                RecordColumns.MODIFIED
            };

            internal static readonly int IDENTITY_ID_IDX = Array.IndexOf(ALL, RecordColumns.IDENTITY_ID);
            internal static readonly int DATASET_NAME_IDX = Array.IndexOf(ALL, RecordColumns.DATASET_NAME);
            internal static readonly int KEY_IDX = Array.IndexOf(ALL, RecordColumns.KEY);
            internal static readonly int VALUE_IDX = Array.IndexOf(ALL, RecordColumns.VALUE);
            internal static readonly int SYNC_COUNT_IDX = Array.IndexOf(ALL, RecordColumns.SYNC_COUNT);
            internal static readonly int LAST_MODIFIED_TIMESTAMP_IDX = Array.IndexOf(ALL, RecordColumns.LAST_MODIFIED_TIMESTAMP);
            internal static readonly int LAST_MODIFIED_BY_IDX = Array.IndexOf(ALL, RecordColumns.LAST_MODIFIED_BY);
            internal static readonly int DEVICE_LAST_MODIFIED_TIMESTAMP_IDX = Array.IndexOf(ALL, RecordColumns.DEVICE_LAST_MODIFIED_TIMESTAMP);
            internal static readonly int MODIFIED_IDX = Array.IndexOf(ALL, RecordColumns.MODIFIED);

            public static String BuildQuery(String conditions)
            {
                String query = "SELECT " + String.Join(",", ALL) + " FROM records";
                if (conditions != null && conditions.Trim().Length > 0)
                {
                    query = query + " WHERE " + conditions;
                }
                return query;
            }
        }

        /// <summary>
        /// The reader must come from a RecordColumns.BuildQuery select, because columns are read by
        /// ordinal. A NULL value becomes null, and a NULL last_modified_by becomes an empty string.
        /// Both timestamps are text tick counts, at 10,000,000 per second, marked as UTC, so a NULL
        /// or non-numeric timestamp throws. modified is true only when the stored integer is
        /// exactly 1.
        /// </summary>
        private static Record RecordFromReader(SqliteDataReader reader)
        {
            return new Record
            (
                reader.GetString(RecordColumns.KEY_IDX),
                !reader.IsDBNull(RecordColumns.VALUE_IDX) ? reader.GetString(RecordColumns.VALUE_IDX) : null,
                reader.GetInt32(RecordColumns.SYNC_COUNT_IDX),
                new DateTime(long.Parse(reader.GetString(RecordColumns.LAST_MODIFIED_TIMESTAMP_IDX), CultureInfo.InvariantCulture.NumberFormat), DateTimeKind.Utc),
                !reader.IsDBNull(RecordColumns.LAST_MODIFIED_BY_IDX) ? reader.GetString(RecordColumns.LAST_MODIFIED_BY_IDX) : string.Empty,
                new DateTime(long.Parse(reader.GetString(RecordColumns.DEVICE_LAST_MODIFIED_TIMESTAMP_IDX), CultureInfo.InvariantCulture.NumberFormat), DateTimeKind.Utc),
                reader.GetInt32(RecordColumns.MODIFIED_IDX) == 1
            );
        }
    }
}
