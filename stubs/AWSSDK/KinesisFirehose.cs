// Stand-in for Amazon Kinesis Firehose (Amazon.KinesisFirehose): an ingestion server that accepts every record, keeps it in a static list a run or test can read, and answers success through the callback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Amazon.KinesisFirehose.Model;
using Amazon.Runtime;
using Amazon.Runtime.Internal;

namespace Amazon.KinesisFirehose.Model
{
    public class Record
    {
        public MemoryStream Data { get; set; }
    }

    public class PutRecordRequest : AmazonWebServiceRequest
    {
        public string DeliveryStreamName { get; set; }
        public Record Record { get; set; }
    }

    public class PutRecordResponse : AmazonWebServiceResponse
    {
        public string RecordId { get; set; }
    }
}

namespace Amazon.KinesisFirehose
{
    public interface IAmazonKinesisFirehose : IDisposable
    {
        void PutRecordAsync(PutRecordRequest request, AmazonServiceCallback<PutRecordRequest, PutRecordResponse> callback, AsyncOptions options = null);
    }

    public class AmazonKinesisFirehoseClient : IAmazonKinesisFirehose
    {
        /// <summary>One record the stand-in server received.</summary>
        public class ReceivedRecord
        {
            public string DeliveryStreamName;
            public string RecordId;
            public byte[] Data;
        }

        /// <summary>Every record received by any client, in arrival order.</summary>
        public static readonly List<ReceivedRecord> ReceivedRecords = new List<ReceivedRecord>();

        private readonly AWSCredentials credentials;
        private readonly RegionEndpoint region;
        private bool disposed;

        /// <summary>
        /// The credentials and region are stored but never used. The SDK client signs each request
        /// with the credentials and sends it to that region's endpoint.
        /// </summary>
        public AmazonKinesisFirehoseClient(AWSCredentials credentials, RegionEndpoint region)
        {
            this.credentials = credentials;
            this.region = region;
        }

        public void PutRecordAsync(PutRecordRequest request, AmazonServiceCallback<PutRecordRequest, PutRecordResponse> callback, AsyncOptions options = null)
        {
            options = options ?? new AsyncOptions();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                PutRecordResponse response = null;
                Exception exception = null;
                try
                {
                    response = PutRecord(request);
                }
                catch (Exception e)
                {
                    exception = e;
                }

                if (callback == null) return;
                var result = new AmazonServiceResult<PutRecordRequest, PutRecordResponse>(request, response, exception, options.State);
                if (options.ExecuteCallbackOnMainThread)
                    UnityRequestQueue.Instance.ExecuteOnMainThread(() => callback(result));
                else
                    callback(result);
            });
        }

        /// <summary>
        /// Any request with data and a stream name is accepted. The real service also rejects
        /// records sent to a delivery stream that does not exist, with ResourceNotFoundException.
        /// </summary>
        private PutRecordResponse PutRecord(PutRecordRequest request)
        {
            if (disposed) throw new ObjectDisposedException(nameof(AmazonKinesisFirehoseClient));
            if (request == null || request.Record == null || request.Record.Data == null)
                throw new AmazonServiceException("1 validation error detected: Value null at 'record' failed to satisfy constraint", "ValidationException", 400);
            if (string.IsNullOrEmpty(request.DeliveryStreamName))
                throw new AmazonServiceException("Delivery stream name is required", "ValidationException", 400);

            var received = new ReceivedRecord
            {
                DeliveryStreamName = request.DeliveryStreamName,
                RecordId = Guid.NewGuid().ToString("N"),
                Data = request.Record.Data.ToArray()
            };
            lock (ReceivedRecords) ReceivedRecords.Add(received);
            return new PutRecordResponse { RecordId = received.RecordId };
        }

        public void Dispose() { disposed = true; }
    }
}
