/*
 * Collects a real name and an ID number, stores both locally and checks them with the cloud Faceid
 * IdCardVerification API. On a Result of "0" it marks AntiAddictionMgr as authorized and closes
 * the panel. Awake fills the fields with the last saved values. An empty field is rejected with a
 * tip before anything is saved or sent. The Sync call returns only once the response arrives, and
 * any exception is logged and shown as a tip.
 */
using System;
using Torrevan.AntiAddiction;
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using TencentCloud.Faceid.V20180301;
using TencentCloud.Faceid.V20180301.Models;
using UnityEngine;
using UnityEngine.UI;
using Fenleno.Utils;

namespace Torrevan.UI
{
    public class PanelRealNameAuth : PanelBase
    {
        public InputField inputFieldName;
        public InputField inputFieldIDNumber;
        /// <summary>
        /// Keys under which DataTool stores the last entered name and ID number.
        /// </summary>
        const String KEY_REAL_NAME_AUTH_NAME = "KEY_REAL_NAME_AUTH_NAME";
        const String KEY_REAL_NAME_AUTH_ID_NUMBER = "KEY_REAL_NAME_AUTH_ID_NUMBER";


        private void Awake()
        {
            // An empty string is used when nothing has been saved yet.
            inputFieldName.text = DataTool.LoadLocalStringData(KEY_REAL_NAME_AUTH_NAME, "");
            inputFieldIDNumber.text =
                DataTool.LoadLocalStringData(KEY_REAL_NAME_AUTH_ID_NUMBER, "");
        }

        public void OnSubmitBtnClick()
        {
            // Only null or empty input is rejected, so whitespace-only text passes to the request.
            if (string.IsNullOrEmpty(inputFieldName.text))
            {
                UIMgr.Instance.ShowTip("请填写真实姓名", true, false, 0f, 1.5f);
                return;
            }

            if (string.IsNullOrEmpty(inputFieldIDNumber.text))
            {
                UIMgr.Instance.ShowTip("请填写真实的身份证号码", true, false, 0f, 1.5f);
                return;
            }
            
            // The values are saved before the request, so they are prefilled next time even when
            // verification fails or throws.
            DataTool.SaveLocalStringData(KEY_REAL_NAME_AUTH_NAME, inputFieldName.text);
            DataTool.SaveLocalStringData(KEY_REAL_NAME_AUTH_ID_NUMBER, inputFieldIDNumber.text);
            
            try
            {
                // 实例化一个认证对象，入参需要传入腾讯云账户 SecretId 和 SecretKey，此处还需注意密钥对的保密
                // 代码泄露可能会导致 SecretId 和 SecretKey 泄露，并威胁账号下所有资源的安全性。以下代码示例仅供参考，建议采用更安全的方式来使用密钥，请参见：https://cloud.tencent.com/document/product/1278/85305
                // 密钥可前往官网控制台 https://console.cloud.tencent.com/cam/capi 进行获取
                Credential cred = new Credential
                {
                    SecretId = "YOUR_SECRET_ID",
                    SecretKey = "YOUR_SECRET_KEY"
                };
                // 实例化一个client选项，可选的，没有特殊需求可以跳过
                ClientProfile clientProfile = new ClientProfile();
                HttpProfile httpProfile = new HttpProfile();
                // Service endpoint, used together with the region given to the client.
                httpProfile.Endpoint = ("faceid.tencentcloudapi.com");
                clientProfile.HttpProfile = httpProfile;
                // 实例化要请求产品的client对象,clientProfile是可选的
                FaceidClient client = new FaceidClient(cred, "ap-beijing", clientProfile);
                // 实例化一个请求对象,每个接口都会对应一个request对象
                IdCardVerificationRequest req = new IdCardVerificationRequest()
                {
                    IdCard = inputFieldIDNumber.text,
                    Name = inputFieldName.text
                };

                // 返回的resp是一个IdCardVerificationResponse的实例，与请求对象对应
                IdCardVerificationResponse resp = client.IdCardVerificationSync(req);

                // Result is compared as the string "0". Any other result shows the service's
                // Description for 2.5 s and leaves the panel open.
                if (resp.Result == "0")
                {
                    UIMgr.Instance.ShowTip("认证成功！", true, false, 0.1f, 1.5f);
                    AntiAddictionMgr.IsAuthorized = true;
                    CloseWithAnimation();
                }
                else
                {
                    UIMgr.Instance.ShowTip(resp.Description, true, true, 0.3f, 2.5f);
                }
            }
            catch (Exception e)
            {
                // Failures in building or sending the request end up here, and the panel stays
                // open.
                Debug.LogError(e);
                UIMgr.Instance.ShowTip(e.Message, true, false, 0, 1.5f);
            }
        }
    }
}
