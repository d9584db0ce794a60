// Stand-in for the AWS Security Token Service model (Amazon.SecurityToken.Model.Credentials): fixed keys used as AWSCredentials; nothing is checked.
using System;
using Amazon.Runtime;

namespace Amazon.SecurityToken.Model
{
    public class Credentials : AWSCredentials
    {
        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
        public string SessionToken { get; set; }
        public DateTime Expiration { get; set; }

        public override ImmutableCredentials GetCredentials()
        {
            return new ImmutableCredentials(AccessKeyId, SecretAccessKey, SessionToken);
        }
    }
}
