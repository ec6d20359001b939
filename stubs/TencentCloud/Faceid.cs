// Stand-in for TencentCloud SDK (FaceID identity check): credentials, profiles, FaceidClient and the ID card verification models. No network.
using System;

namespace TencentCloud.Common
{
    public class Credential
    {
        public string SecretId { get; set; }
        public string SecretKey { get; set; }
    }
}

namespace TencentCloud.Common.Profile
{
    public class HttpProfile
    {
        public string Endpoint { get; set; }
    }

    public class ClientProfile
    {
        public HttpProfile HttpProfile { get; set; } = new HttpProfile();
    }
}

namespace TencentCloud.Faceid.V20180301.Models
{
    public class IdCardVerificationRequest
    {
        public string IdCard { get; set; }
        public string Name { get; set; }
    }

    public class IdCardVerificationResponse
    {
        /// <summary>"0" when name and ID number match a record; otherwise a negative code, explained in Description.</summary>
        public string Result { get; set; }
        public string Description { get; set; }
        public string RequestId { get; set; }
    }
}

namespace TencentCloud.Faceid.V20180301
{
    using TencentCloud.Common;
    using TencentCloud.Common.Profile;
    using TencentCloud.Faceid.V20180301.Models;

    /// <summary>
    /// Answers without a network from the request itself: the name must be given ("-3" otherwise) and the ID
    /// number must be an 18-character mainland resident ID whose last character is its ISO 7064 MOD 11-2 check
    /// character ("-2" otherwise). A well-formed pair passes ("0"). No network, no key.
    /// </summary>
    public class FaceidClient
    {
        static readonly int[] Weights = { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
        const string CheckChars = "10X98765432";

        readonly Credential m_Credential;
        readonly string m_Region;
        readonly ClientProfile m_Profile;

        public FaceidClient(Credential credential, string region, ClientProfile profile)
        {
            m_Credential = credential;
            m_Region = region;
            m_Profile = profile;
        }

        public IdCardVerificationResponse IdCardVerificationSync(IdCardVerificationRequest req)
        {
            var resp = new IdCardVerificationResponse { RequestId = Guid.NewGuid().ToString() };
            if (string.IsNullOrWhiteSpace(req.Name))
            {
                resp.Result = "-3";
                resp.Description = "姓名不合法";
            }
            else if (!IsWellFormedId(req.IdCard))
            {
                resp.Result = "-2";
                resp.Description = "身份证号不合法（长度或校验位不正确）";
            }
            else
            {
                resp.Result = "0";
                resp.Description = "成功";
            }
            return resp;
        }

        internal static bool IsWellFormedId(string id)
        {
            if (id == null || id.Length != 18) return false;
            int sum = 0;
            for (int i = 0; i < 17; i++)
            {
                if (id[i] < '0' || id[i] > '9') return false;
                sum += (id[i] - '0') * Weights[i];
            }
            return char.ToUpperInvariant(id[17]) == CheckChars[sum % 11];
        }
    }
}
