// Stand-in for Amazon Cognito Identity (Amazon.CognitoIdentity): a sign-in service that hands out no identity until a test sets one (AmazonCognitoIdentityClient.AssignedIdentityId).
using System;
using System.Collections.Generic;
using Amazon.CognitoIdentity.Model;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class AmazonCognitoIdentityException : AmazonServiceException
    {
        public AmazonCognitoIdentityException(string message) : base(message) { }
        public AmazonCognitoIdentityException(string message, Exception innerException) : base(message, innerException) { }
        public AmazonCognitoIdentityException(string message, string errorCode, int statusCode) : base(message, errorCode, statusCode) { }
    }

    public class AmazonCognitoIdentityResult<TResponse>
    {
        public AmazonCognitoIdentityResult(TResponse response, Exception exception, object state)
        {
            Response = response;
            Exception = exception;
            State = state;
        }

        public TResponse Response { get; }
        public Exception Exception { get; }
        public object State { get; }
    }

    public delegate void AmazonCognitoIdentityCallback<TResponse>(AmazonCognitoIdentityResult<TResponse> result);

    /// <summary>
    /// The identity service. Nobody is signed in here: GetId fails with NotAuthorizedException unless a test
    /// has set AssignedIdentityId, which is then the identity of every pool and every set of logins.
    /// </summary>
    public class AmazonCognitoIdentityClient
    {
        public static string AssignedIdentityId { get; set; }

        private readonly RegionEndpoint region;

        public AmazonCognitoIdentityClient(RegionEndpoint region)
        {
            this.region = region;
        }

        /// <summary>
        /// This stub sends no request and ignores IdentityPoolId and Logins. The SDK's client asks
        /// Cognito, which answers per pool and logins.
        /// </summary>
        public GetIdResponse GetId(GetIdRequest request)
        {
            var id = AssignedIdentityId;
            if (string.IsNullOrEmpty(id))
                throw new AmazonCognitoIdentityException("No identity: the stand-in identity service has no signed-in user", "NotAuthorizedException", 400);
            return new GetIdResponse { IdentityId = id };
        }

        public GetCredentialsForIdentityResponse GetCredentialsForIdentity(GetCredentialsForIdentityRequest request)
        {
            var id = AssignedIdentityId;
            if (string.IsNullOrEmpty(id) || !string.Equals(id, request.IdentityId, StringComparison.Ordinal))
                throw new AmazonCognitoIdentityException("Identity '" + request.IdentityId + "' is not known to the stand-in identity service", "ResourceNotFoundException", 400);
            // The access key here is built from the id and the secret key and session token are
            // empty. The SDK returns temporary AWS credentials issued by the service.
            return new GetCredentialsForIdentityResponse
            {
                IdentityId = id,
                Credentials = new ImmutableCredentials("STANDIN-" + id, string.Empty, string.Empty),
                Expiration = DateTime.UtcNow.AddHours(1)
            };
        }
    }
}

namespace Amazon.CognitoIdentity.Model
{
    public class GetIdRequest : AmazonWebServiceRequest
    {
        public string IdentityPoolId { get; set; }
        public Dictionary<string, string> Logins { get; set; } = new Dictionary<string, string>();
    }

    public class GetIdResponse : AmazonWebServiceResponse
    {
        public string IdentityId { get; set; }
    }

    public class GetCredentialsForIdentityRequest : AmazonWebServiceRequest
    {
        public string IdentityId { get; set; }
        public Dictionary<string, string> Logins { get; set; } = new Dictionary<string, string>();
    }

    public class GetCredentialsForIdentityResponse : AmazonWebServiceResponse
    {
        public string IdentityId { get; set; }
        public ImmutableCredentials Credentials { get; set; }
        /// <summary>UTC.</summary>
        public DateTime Expiration { get; set; }
    }
}
