/*
 * Wraps the Cognito Sync client so the sync manager can list datasets, read the records changed
 * since a sync count, push record patches and delete datasets for one identity. Every request
 * carries the identity pool and identity id read from the credentials at call time. Service
 * records and datasets are copied into the sync manager's own Record and DatasetMetadata types. A
 * push sends back the session token returned by the ListUpdates before it, so a sync lists first
 * and then puts.
 */
using System;
using System.Collections.Generic;
using Amazon.CognitoIdentity;
using Amazon.CognitoSync.Model;
using Amazon.Runtime;

namespace Amazon.CognitoSync.SyncManager.Internal
{
	/// <summary>
	/// The remote side of the game's sync: the Cognito Sync service, addressed with the identity of the
	/// game's credentials. Service errors for a conflict or a missing dataset become the sync manager's
	/// DataConflictException / DatasetNotFoundException; other service errors pass through as they are.
	/// Every call blocks, so it is made off the main thread.
	/// </summary>
	public class MyCognitoSyncStorage : IRemoteDataStorage, IDisposable
	{
		private readonly MyCognitoAWSCredentials credentials;
		private readonly AmazonCognitoSyncClient client;

		public MyCognitoSyncStorage(MyCognitoAWSCredentials credentials, AmazonCognitoSyncConfig config)
		{
			if (credentials == null)
			{
				throw new ArgumentNullException("credentials");
			}

			this.credentials = credentials;
			// The client signs with the same credentials object, so the signing and the identity
			// id read below come from one source.
			client = new AmazonCognitoSyncClient(credentials, config);
		}

		private string IdentityPoolId
		{
			get { return credentials.IdentityPoolId; }
		}

		private string IdentityId
		{
			// Read on every request rather than cached, so each call uses the identity the
			// credentials hold at that moment.
			get { return credentials.GetIdentityId(); }
		}

		public List<DatasetMetadata> GetDatasetMetadata()
		{
			// One ListDatasets call; the result has one entry per dataset in the response.
			ListDatasetsResponse response = client.ListDatasets(new ListDatasetsRequest { IdentityPoolId = IdentityPoolId, IdentityId = IdentityId });
			List<DatasetMetadata> result = new List<DatasetMetadata>();
			foreach (Dataset dataset in response.Datasets)
			{
				result.Add(ToMetadata(dataset));
			}
			return result;
		}

		public DatasetMetadata GetDatasetMetadata(string datasetName)
		{
			try
			{
				DescribeDatasetResponse response = client.DescribeDataset(new DescribeDatasetRequest { IdentityPoolId = IdentityPoolId, IdentityId = IdentityId, DatasetName = datasetName });
				return ToMetadata(response.Dataset);
			}
			catch (ResourceNotFoundException e)
			{
				throw new DatasetNotFoundException(e.Message, e);
			}
		}

		public DatasetUpdates ListUpdates(string datasetName, long lastSyncCount)
		{
			// The service returns the records changed after lastSyncCount, and the session token
			// in its answer is what PutRecords must send back.
			ListRecordsResponse response = client.ListRecords(new ListRecordsRequest
			{
				IdentityPoolId = IdentityPoolId,
				IdentityId = IdentityId,
				DatasetName = datasetName,
				LastSyncCount = lastSyncCount
			});

			List<Record> records = new List<Record>();
			foreach (Model.Record remoteRecord in response.Records)
			{
				records.Add(ToRecord(remoteRecord));
			}

			return new DatasetUpdates(datasetName, records, response.DatasetSyncCount, response.SyncSessionToken,
				response.DatasetExists, response.DatasetDeletedAfterRequestedSyncCount, response.MergedDatasetNames);
		}

		/// <summary>Pushes the records (a null value removes the key); returns them as the service stored them.</summary>
		public List<Record> PutRecords(string datasetName, List<Record> records, string syncSessionToken)
		{
			UpdateRecordsRequest request = new UpdateRecordsRequest
			{
				IdentityPoolId = IdentityPoolId,
				IdentityId = IdentityId,
				DatasetName = datasetName,
				SyncSessionToken = syncSessionToken
			};

			foreach (Record record in records)
			{
				// Each local record becomes one patch. Its SyncCount lets the service tell that
				// the record changed remotely since it was read, which surfaces as the conflict
				// below. A record without a device date is stamped with the current UTC time.
				request.RecordPatches.Add(new RecordPatch
				{
					Op = record.Value == null ? Operation.Remove : Operation.Replace,
					Key = record.Key,
					Value = record.Value,
					SyncCount = record.SyncCount,
					DeviceLastModifiedDate = record.DeviceLastModifiedDate ?? DateTime.UtcNow
				});
			}

			UpdateRecordsResponse response;
			try
			{
				response = client.UpdateRecords(request);
			}
			catch (ResourceConflictException e)
			{
				throw new DataConflictException(e.Message, e);
			}

			List<Record> updated = new List<Record>();
			foreach (Model.Record remoteRecord in response.Records)
			{
				updated.Add(ToRecord(remoteRecord));
			}
			return updated;
		}

		public void DeleteDataset(string datasetName)
		{
			try
			{
				client.DeleteDataset(new DeleteDatasetRequest { IdentityPoolId = IdentityPoolId, IdentityId = IdentityId, DatasetName = datasetName });
			}
			catch (ResourceNotFoundException e)
			{
				throw new DatasetNotFoundException(e.Message, e);
			}
		}

		public void Dispose()
		{
			// Disposes only the client; the credentials passed in are not disposed here.
			client.Dispose();
		}

		private static Record ToRecord(Model.Record remoteRecord)
		{
			return new Record(remoteRecord.Key, remoteRecord.Value, remoteRecord.SyncCount, remoteRecord.LastModifiedDate,
				remoteRecord.LastModifiedBy, remoteRecord.DeviceLastModifiedDate, false);
		}

		private static DatasetMetadata ToMetadata(Dataset dataset)
		{
			return new DatasetMetadata(dataset.DatasetName, dataset.CreationDate, dataset.LastModifiedDate, dataset.LastModifiedBy,
				dataset.DataStorage, dataset.NumRecords);
		}
	}
}
