/*
 * Builds the two requests used by the verify flow on top of JsonOperation and turns the replies
 * into UnityEvents. The endpoint and RSA settings are picked by matching the "State" app variable
 * against URL_LIST and InfoList. Awake decrypts the configured RSA key, and RsaDecode later uses
 * it on base64 payloads. CheckServerState and SendLicenseKey set URL, SubFolder and POST_Mode on
 * the base before CreateProcessCoroutine. HandleResponse dispatches on the response ID to
 * On_STATE_Response or On_EVVAVEX_Response.
 */
using UnityEngine;
using RSAExtensions.ArpanTECH;
using BelteMex.Network;
using System;

namespace EVVAVEX
{
    public class Json_EVVAVEX : JsonOperation
    {
        private const string rspw = "<RSA_KEY_PASSWORD>";

        /// <summary>
        /// Always true. HandleResponse depends on this because it casts every response to
        /// WebResponseJsonObject.
        /// </summary>
        public override bool UseJsonObject
        {
            get
            {
                return true;
            }
        }
        [Serializable]
        public class UnityEvent_EVVAVEX : UnityEngine.Events.UnityEvent<bool, EVVAVEX_Response_CODE, object> { }

        [Serializable]
        public class UnityEvent_STATE : UnityEngine.Events.UnityEvent<bool> { }
        /// <summary>
        /// One entry per app state. It holds the encrypted RSA key and its size, which InitRSA
        /// reads through Info.
        /// </summary>
        [Serializable]
        public class SecurityInfo
        {
            public string RSA_KEY;
            public string State = "App";
            public int RSA_KEY_BITS = 1024;
        }

        /// <summary>
        /// One endpoint set per app state. It gives separate sub-folders for key verification and
        /// the state check, which share a base URL and POST mode.
        /// </summary>
        [Serializable]
        public class URL_ITEM
        {
            public string State;
            public string URL;
            public string SubFolderVerify;
            public string SubFolderCheckState;
            public Json_POST_Mode POST_MODE;
        }

        /// <summary>
        /// TrialVersion and Approved are negative and share one branch in HandleResponse. NoUse and
        /// any value outside the listed cases raise no event.
        /// </summary>
        public enum EVVAVEX_Response_CODE
        {
            TrialVersion = -2,
            Approved = -1,
            InsufficientInputData = 0,
            IncorrectLicenseKey = 1,
            ExceedTheDeviceAmount = 2,
            ExceedExpirationDate = 3,
            ExceedTrailExpirationDate = 4,
            NoUse = 9999,
        }

        public SecurityInfo[] InfoList;

        SecurityInfo m_Info;

        /// <summary>
        /// Returns the first InfoList entry whose State equals the "State" app variable and caches
        /// it. A miss returns null, is not cached, and is searched again on the next read.
        /// </summary>
        public SecurityInfo Info
        {
            get
            {
                if (m_Info != null)
                {
                    return m_Info;
                }

                foreach (var item in InfoList)
                {
                    if (item.State == Util.GetAppVariable("State"))
                    {
                        m_Info = item;
                        return item;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// The decrypted key text produced by InitRSA. RsaDecode builds a fresh RSAx from it on
        /// each call.
        /// </summary>
        private string rsa_pub_key;

        public URL_ITEM[] URL_LIST;

        public DateTime Deadline;

        public UnityEvent_EVVAVEX On_EVVAVEX_Response;
        public UnityEvent_STATE On_STATE_Response;
 

        /// <summary>
        /// Replaced by the matching SecurityInfo value, whose default is 1024, whenever Info is
        /// found.
        /// </summary>
        private int RSA_KEY_BITS = 512;

        private string info = string.Empty;

        /// <summary>
        /// Returns the first entry for the current app state, or null. SendLicenseKey and
        /// CheckServerState read its fields directly, so a matching entry has to exist.
        /// </summary>
        private URL_ITEM GetURLInfo()
        {
            foreach (var item in URL_LIST)
            {
                if (item.State == Util.GetAppVariable("State"))
                {
                    return item;
                }
            }
            return null;
        }

        public bool UseFakeUUID;
        public string FakeUUID;

        public RuntimePlatform FakePlatform= RuntimePlatform.WindowsEditor;

        /// <summary>
        /// Maps the runtime platform to the label sent as "platform". Unlisted platforms such as
        /// tvOS give null.
        /// </summary>
        public static string GetPlatformFolderForAssetBundles(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WindowsWebPlayer:
                    return "WebPlayer";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXWebPlayer:
                    return "OSX";
                case RuntimePlatform.WebGLPlayer:
                    return "WebGL";
                case RuntimePlatform.LinuxPlayer:
                    return "Linux";
                default:
                    {
                        return null;
                    }
            }
        }

        string uuid;
        /// <summary>
        /// Read once from SystemInfo and then cached for both the request and IsValid's deviceID
        /// comparison.
        /// </summary>
        public string UUID
        {
            get
            {
                if (uuid == null)
                {
                    uuid = SystemInfo.deviceUniqueIdentifier;
                }
                return uuid;
            }
        }

        /// <summary>
        /// Collects device and license fields into the request. UseFakeUUID swaps only the UUID
        /// that is sent; Verify.IsValid still compares against UUID.
        /// </summary>
        public void SendLicenseKey(string licenseKey,string productName)
        {
            WebRequestJsonObject data = new WebRequestJsonObject((int)WebAction_EVVAVEX.SEND_LICENSE_KEY);
            if (UseFakeUUID)
            {
                data["deviceUUID"] = FakeUUID;
            }
            else
            {
                data["deviceUUID"] = UUID;
            }
            string os = SystemInfo.operatingSystem;
            // Keeps only the text before the first slash, so "abc / def" is sent as "abc".
            int slash = os.IndexOf('/');
            if (slash >= 0)
            {
                os = os.Substring(0, slash).Trim();
            }

            data["os"] = os;
            data["deviceName"] = SystemInfo.deviceName;
            data["deviceModel"] = SystemInfo.deviceModel;
            data["licenseKey"] = licenseKey;
            data["productName"] = productName;
            data["platform"] = GetPlatformFolderForAssetBundles(Application.platform);

            // The base URL, sub-folder and POST mode are set just before sending because
            // CheckServerState uses a different sub-folder on the same base.
            URL_ITEM item= GetURLInfo();
            URL = item.URL;
            SubFolder = item.SubFolderVerify;
            POST_Mode = item.POST_MODE;

            CreateProcessCoroutine(data);
        }

        /// <summary>
        /// The reply comes back through HandleResponse's CHECK_SERVER_STATE case.
        /// </summary>
        public void CheckServerState(string productName)
        {
            WebRequestJsonObject data = new WebRequestJsonObject((int)WebAction_EVVAVEX.CHECK_SERVER_STATE);

            URL_ITEM item = GetURLInfo();
            URL = item.URL;
            SubFolder = item.SubFolderCheckState;
            POST_Mode = item.POST_MODE;

            data["productName"] = productName;
            data["platform"] = GetPlatformFolderForAssetBundles(Application.platform);
            CreateProcessCoroutine(data);
        }

        protected override void Awake()
        {
            base.Awake();

            InitRSA();
        }

        /// <summary>
        /// Without a matching SecurityInfo or RSA key, it asks the application to quit and returns
        /// before rsa_pub_key is set.
        /// </summary>
        void InitRSA()
        {
            SecurityInfo info = Info;
            string rsa_key = null;
            if (info != null)
            {
                rsa_key=info.RSA_KEY;
                RSA_KEY_BITS = info.RSA_KEY_BITS;
            }
            
            if (rsa_key == null)
            {
                Application.Quit();
                Debug.Log("Program error, Application.Quit()");
                return;
            }
            // The stored key is decrypted with TripleDES using the rspw constant.
            rsa_pub_key = BelteMex.PropertyDrawerLib.DataSafeFunction.Decrypt(rsa_key
                                     , new string[] { rspw }
                                     , new Type[] {
                                         typeof(System.Security.Cryptography.TripleDESCryptoServiceProvider)
                                     }, true);
        }

        /// <summary>
        /// Returns null on bad base64 or a failed decryption, since every exception is swallowed.
        /// Callers treat null as rejection.
        /// </summary>
        public string RsaDecode(string enc)
        {
            try
            {
                var rsaDec = new RSAx(rsa_pub_key, RSA_KEY_BITS);
                var encBytes = System.Convert.FromBase64String(enc);
                rsaDec.Ignor_PKCS_V1_5_BYTE1_ONE_IS_VALID = true;
                var decBytes = rsaDec.Decrypt(encBytes, false, false);
                return System.Text.Encoding.UTF8.GetString(decBytes);
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Dispatches on the request's action ID. Any other ID raises nothing.
        /// </summary>
        public void HandleResponse(WebResponseData response)
        {
            switch ((WebAction_EVVAVEX)response.ResponseID)
            {
                case WebAction_EVVAVEX.CHECK_SERVER_STATE:
                    {
                        WebResponseJsonObject r = response as WebResponseJsonObject;
                        // Listeners receive true only when that field equals "F".
                        On_STATE_Response.Invoke(r["ascoolascucumber"].Value == "F");
                    }
                    break;
                case WebAction_EVVAVEX.SEND_LICENSE_KEY:
                    {
                        WebResponseJsonObject r = response as WebResponseJsonObject;
                        int err;
                        // When "code" isn't an integer, no event is raised at all.
                        if (int.TryParse(r["code"], out err))
                        {
                            EVVAVEX_Response_CODE rc = (EVVAVEX_Response_CODE)err;
                            switch (rc)
                            {
                                case EVVAVEX_Response_CODE.TrialVersion:
                                case EVVAVEX_Response_CODE.Approved:
                                    {
                                        //在有效期內代表當前設備已認證
                                        string str = r["message"];
                                        // The success flag is verification == "T". The raw message
                                        // string goes through as the event data, and
                                        // EVVAVEX_Verify decrypts and checks it.
                                        On_EVVAVEX_Response.Invoke(r["verification"].Value == "T", rc, str);
                                    }
                                    break;
                                case EVVAVEX_Response_CODE.InsufficientInputData:
                                case EVVAVEX_Response_CODE.IncorrectLicenseKey:
                                case EVVAVEX_Response_CODE.ExceedTheDeviceAmount:
                                case EVVAVEX_Response_CODE.ExceedExpirationDate:
                                case EVVAVEX_Response_CODE.ExceedTrailExpirationDate:
                                    {
                                        On_EVVAVEX_Response.Invoke(r["verification"].Value == "T", rc, (string)r["message"]);
                                    }
                                    break;
                            }
                        }
                    }
                    break;
            }
        }

    }
}
