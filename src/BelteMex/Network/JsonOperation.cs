/*
 * A Unity component that turns a request object into a UnityWebRequest, sends it in a coroutine
 * and reports back through UnityEvents. The public request overloads wrap JSON nodes in
 * WebRequestJsonObject and hand them to CreateProcessCoroutine, which copies UserData onto the
 * request and starts CreateProcess. CreateProcess builds the query string from QUERY and
 * QUERY_Mode, picks the body encoding from METHOD and POST_Mode, applies headers and waits with an
 * optional timeout and progress reports. It then converts the body through ConvertBytes or
 * FromToken and invokes OnResponse, or OnError on failure. Awake must run first, because it fills
 * the static action maps and builds the AES configuration used for every encryption step.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using System;
using System.Collections;
using SLua;
using System.Collections.Generic;
using BelteMex.PropertyDrawerLib;
using System.Security.Cryptography;

namespace BelteMex.Network
{
    /// <summary>
    /// 未認證的網路資料交換元件
    /// </summary>
    [CustomLuaClass(Inclusive = true)]
    public class JsonOperation : MonoBehaviour
    {
        public bool UseLua = false;
        /// <summary>
        /// 本物件是否使用原生Json物件
        /// </summary>
        [SerializeField]
        protected bool m_UseJsonObject;
        /// <summary>
        /// 回應的類型資訊（使用Lua時不生效）
        /// </summary>
        [NonSerialized]
        public Type ResponseType;
        /// <summary>
        /// 會在程式中使用JsonObjectSerializer.Serialize和JsonObjectSerializer.Deserialize的方式轉換資料
        /// </summary>
        public bool UseJsonObjectSerializer = false;
        /// <summary>
        /// 狀態回來的基本Url
        /// </summary>
        [DoToLua]
        public string URL;
        /// <summary>
        /// 是否使用Get方式取值
        /// </summary>
        [Header("Http Query")]
        [DoToLua]
        public bool QUERY;
        /// <summary>
        /// 如果為true時不會自動解析，回傳結果為Binary資料,可利用extension class將之轉換成其他格式
        /// </summary>
        [DoToLua]
        public bool BinaryResponse = false;
        /// <summary>
        /// When set, CreateProcess gives up once TimeOutValue seconds of real time pass without the
        /// request's progress rising.
        /// </summary>
        [DoToLua]
        public bool UseTimeOut;
        /// <summary>
        /// Seconds of inactivity allowed; the deadline moves forward by this amount each time
        /// progress increases.
        /// </summary>
        [DoToLua]
        public float TimeOutValue;
        /// <summary>
        /// 在檔案上傳的情況下，指示是否由程式端將tenplate加密
        /// </summary>
        [DoToLua]
        public bool FileEncrypted;
        /// <summary>
        /// 指示QueryMode == QUERY_MODE.ByCollection下，是否由程式端將個參數加密
        /// 
        /// 指示QueryMode == QUERY_MODE.ByToken附，是否由程式端將tenplate加密
        /// </summary>
        [DoToLua]
        public bool QueryEncrypted;
        /// <summary>
        /// 指示請求的POST資料或整個Query是否為加密資料
        /// 
        /// 替代傳遞JsonRequest.Encrypted
        /// </summary>
        [DoToLua]
        public bool Encrypted;
        /// <summary>
        /// 指示請求回來的資料，是否已是加密的內容
        /// 
        /// 替代傳遞JsonRequest.ResponseEncrypted
        /// </summary>
        [DoToLua]
        public bool ResponseEncrypted;
        /// <summary>
        /// Passed together with AES_KEY to DataSafeFunction.Decrypt in Awake to obtain the string
        /// given to aesCfg.UseConfig1.
        /// </summary>
        private const string dspw = "DSPW_PLACEHOLDER";
        /// <summary>
        /// Read only in Awake, so changing it later does not affect aesCfg.
        /// </summary>
        public string AES_KEY;
        /// <summary>
        /// Invoked once per successful request with the converted response, which carries the
        /// request's UserData and action ID.
        /// </summary>
        public WebResponseEvent OnResponse;
        /// <summary>
        /// Receives an error code, a message, the response headers (null when the failure happens
        /// before sending) and the request. After it fires, the coroutine stops and OnResponse is
        /// not called.
        /// </summary>
        public WebErrorEvent OnError;
        /// <summary>
        /// Selects the wait loops that call OnProgess every frame.
        /// </summary>
        public bool UseProgress = false;
        /// <summary>
        /// Called with the send operation's progress, from 0 to 1, once per frame while the request
        /// runs and UseProgress is on.
        /// </summary>
        [ShowIfCondition("editor_OnProgess")]
        public FloatUnityEvent OnProgess;
        /// <summary>
        /// Copied onto each request when CreateProcessCoroutine runs and then onto its response, so
        /// changing it later does not affect requests already started.
        /// </summary>
        [NonSerialized]
        [DoToLua]
        public System.Object UserData;
        /// <summary>
        /// Invoked at the end of Awake, after the action maps and aesCfg are ready.
        /// </summary>
        public UnityEvent OnAwake;
        public UnityEvent OnStart;

        /// <summary>
        /// AES settings built in Awake and used for query values, tokens, uploaded files and
        /// encrypted responses alike.
        /// </summary>
        private Common.Cryptography.AES.AESConfig aesCfg;
        /// <summary>
        /// Appended directly after URL and before the query string, with no separator inserted.
        /// </summary>
        [DoToLua]
        /// <summary>
        /// 用來插入URL字尾的
        /// </summary>
        public string SubFolder = string.Empty;
        /// <summary>
        /// Selects the request kind in CreateProcess. POST further depends on POST_Mode, while GET,
        /// HEAD and DELETE send no body.
        /// </summary>
        [Header("Http Method")]
        [DoToLua]
        public Json_HTTP_METHOD METHOD = Json_HTTP_METHOD.POST;
        /// <summary>
        /// 指定POST方式，若為JsonMethod.PUT則直接由update body傳內容，JsonMethod.POST根據手冊要求
        /// </summary>
        [DoToLua]
        [ShowIfCondition("editor_POST_Mode")]
        public Json_POST_Mode POST_Mode = Json_POST_Mode.ByRawData;
        /// <summary>
        /// 因為json格式在uncode格式中，遇到字串會多加引號；此參數可控制是否要在原Json上提供引號(使用者須自行在原資料上加入跳脫字元)
        /// 在加密的情況下，header會提供加密key，並包進AES中傳送，但原body型態為字串，不包含引號，與api用json type world解析引號型態的情形不符，故提供此參數
        /// </summary>
        [Tooltip("當模式為ByRawData且加密時，額外增加引號(預設為true)")]
        [ShowIfCondition("editor_AddQuotationWhenByRawDataAndEncrypted")]
        public bool AddQuotationWhenByRawDataAndEncrypted = true;
        /// <summary>
        /// 若為ByToken將以該值來傳Token。POST MODE 為JsonMethod.ByRawData 時，該方法會映設Http Query
        /// </summary>
        [DoToLua]
        [ShowIfCondition("editor_TokenName")]
        public string TokenName = "token";
        /// <summary>
        /// 指定QUERY時採用方式，Request中的Action不會使用該方式
        /// </summary>
        [DoToLua]
        [ShowIfCondition("editor_QUERY_Mode")]
        public Json_QUERY_Mode QUERY_Mode = Json_QUERY_Mode.ByCollection;
        /// <summary>
        /// 若為ByToken將以該值來傳Token。GET Mode或POST_Mode為JsonMethod.ByRawData 時，該方法會映設Http Query
        /// </summary>
        [DoToLua]
        [ShowIfCondition("editor_QUERY_TokenName")]
        public string QUERY_TokenName = "token";
        /// <summary>
        /// Copied into aesCfg in Awake, so it must be set before the component wakes.
        /// </summary>
        public int BlockSize = 256;


        /// <summary>
        /// 利用Json Request進行傳送
        /// </summary>
        /// <param name="requestID">方便token取得方法</param> 
        /// <param name="responseID">方便token取得方法</param> 
        /// <param name="value">要解析Data的JSON物件</param>
        public void JsonObjectRequest(int requestID, int responseID, JSONNode value)
        {
            // The typed null makes overload resolution pick the headers overload rather than the
            // query/post one, since both take a fourth argument that could accept null.
            JsonObjectRequest(requestID, responseID, value, (Dictionary<string, string>)null);
        }
        /// <summary>
        /// 利用Json Request進行傳送
        /// </summary>
        /// <param name="requestID">方便token取得方法</param> 
        /// <param name="responseID">方便token取得方法</param> 
        /// <param name="value">要解析Data的JSON物件</param>
        /// <param name="headers">要Append到Request Header的資料</param>
        public void JsonObjectRequest(int requestID, int responseID, JSONNode value, Dictionary<string, string> headers)
        {
            WebRequestJsonObject request = new WebRequestJsonObject(requestID, responseID, value);
            // Headers may be null here; the request's Headers getter then hands CreateProcess an
            // empty dictionary.
            request.Headers = headers;
            CreateProcessCoroutine(request);
        }
        /// <summary>
        /// 利用Json Request進行傳送
        /// </summary>
        /// <param name="requestID">方便token取得方法</param> 
        /// <param name="responseID">方便token取得方法</param> 
        /// <param name="queryValue">要解析Data的JSON物件(Query部份)</param>
        /// <param name="postValue">要解析Data的JSON物件(Post部份)</param>
        public void JsonObjectRequest(int requestID, int responseID, JSONNode queryValue, JSONNode postValue)
        {
            JsonObjectRequest(requestID, responseID, queryValue, postValue, null);
        }
        /// <summary>
        /// 利用Json Request進行傳送
        /// </summary>
        /// <param name="requestID">方便token取得方法</param> 
        /// <param name="responseID">方便token取得方法</param> 
        /// <param name="queryValue">要解析Data的JSON物件(Query部份)</param>
        /// <param name="postValue">要解析Data的JSON物件(Post部份)</param>
        /// <param name="headers">要Append到Request Header的資料</param>
        public void JsonObjectRequest(int requestID, int responseID, JSONNode queryValue, JSONNode postValue, Dictionary<string, string> headers)
        {
            WebRequestJsonObject request = new WebRequestJsonObject(requestID, responseID, queryValue, postValue);
            request.Headers = headers;
            CreateProcessCoroutine(request);
        }
        /// <summary>
        /// 利用Json Request進行傳送
        /// </summary>
        /// <param name="requestID">方便token取得方法</param> 
        /// <param name="responseID">方便token取得方法</param> 
        /// <param name="queryValue">要解析Data的JSON物件(Query部份)</param>
        /// <param name="postValue">要解析Data的JSON物件(Post部份)</param>
        /// <param name="files">要附加在Json要求的檔案</param>
        /// <param name="headers">要Append到Request Header的資料</param>
        public void JsonObjectRequestUpload(int requestID, int responseID, JSONNode queryValue, JSONNode postValue, WebRequestFile[] files, Dictionary<string, string> headers)
        {
            // Files are attached only when POST_Mode is ByWWWForm or UploadFile; other modes
            // ignore them.
            WebRequestJsonObject request = new WebRequestJsonObject(requestID, responseID, queryValue, postValue);
            request.Files = files;
            request.Headers = headers;
            CreateProcessCoroutine(request);
        }

        // ActionMapping
        static Dictionary<string, int> actionID;
        /// <summary>
        /// Reverse of actionID. Both maps are static, so all JsonOperation instances share one
        /// mapping, and each Awake replaces it through OnCreateMapping.
        /// </summary>
        static Dictionary<int, string> actionIDUnmap;

        /// <summary>
        /// Recreates both maps and seeds unity_none as 0, so an override should call this base
        /// method before its own AddMapping calls. Until some instance has woken, Map and UnMap
        /// have no dictionaries to read.
        /// </summary>
        public virtual void OnCreateMapping()
        {
            actionID = new Dictionary<string, int>();
            actionIDUnmap = new Dictionary<int, string>();
            // 設定沒有 actionID 時的預設值
            AddMapping("unity_none", 0);
        }

        /// <summary>
        /// Subclasses may override this to fix the response kind regardless of the serialized flag.
        /// </summary>
        public virtual bool UseJsonObject
        {
            get
            {
                return m_UseJsonObject;
            }
        }
        /// <summary>
        /// By default builds a WebResponseContent for ResponseType; override to supply another
        /// WebResponseData subclass.
        /// </summary>
        protected virtual WebResponseData OnCreateCustomResponse(int id)
        {
            return new WebResponseContent(id, ResponseType);
        }
        /// <summary>
        /// When encrypted, the whole byte body is decrypted with aesCfg first, then the chosen
        /// response object parses the bytes. Exceptions from decryption or parsing are not caught
        /// here, unlike in FromToken.
        /// </summary>
        public virtual WebResponseData ConvertBytes(bool encrypted, byte[] bytes, int id, Dictionary<string, string> responseHeaders)
        {
            WebResponseData ret = null;
            
            if (encrypted)
            {
                bytes = Common.Cryptography.AES.DecryptToBytes(bytes, aesCfg);
            }
            if (UseJsonObject)
            {
                ret = new WebResponseJsonObject(id);
            }
            else
            {
                ret = OnCreateCustomResponse(id);
            }
            ret.OnProcessBytes(bytes);
            ret.ResponseHeaders = responseHeaders;
            return ret;
        }
        /// <summary>
        /// For the custom response, the boxed UseJsonObjectSerializer flag is passed as the
        /// serializer argument; the JSON object response receives null.
        /// </summary>
        public virtual WebResponseData Convert(string json, int id, Dictionary<string, string> responseHeaders)
        {
            WebResponseData ret = null;
            object serializer = null;
            if (UseJsonObject)
            {
                ret = new WebResponseJsonObject(id);
            }
            else
            {
                serializer = UseJsonObjectSerializer;
                ret = OnCreateCustomResponse(id);
            }
            ret.OnProcessJSON(serializer, json);
            ret.ResponseHeaders = responseHeaders;
            return ret;
        }

        protected virtual void Awake()
        {
            OnCreateMapping();
            // 由dspw產生key的解密方式
            aesCfg = new Common.Cryptography.AES.AESConfig();
            // AES_KEY is run through DataSafeFunction.Decrypt with dspw and the TripleDES provider
            // type, and the resulting text configures aesCfg.
            string key = DataSafeFunction.Decrypt(this.AES_KEY, new string[] { dspw }, new Type[] { typeof(TripleDESCryptoServiceProvider) }, true);
            aesCfg.UseConfig1(key);
            aesCfg.BlockSize = BlockSize;
            OnAwake.Invoke();
        }
        protected virtual void Start()
        {
            OnStart.Invoke();
        }
        /// <summary>
        /// Overwrites entries in both directions. If two names are mapped to id 5, both names Map
        /// to 5, but UnMap(5) returns only the later one.
        /// </summary>
        protected static void AddMapping(string strID, int intID)
        {
            actionID[strID] = intID;
            actionIDUnmap[intID] = strID;
        }
        /// <summary>
        /// Unknown actions give -1, which is distinct from the 0 reserved for unity_none.
        /// </summary>
        public static int Map(string action)
        {
            int id;
            if (actionID.TryGetValue(action, out id))
            {
                return id;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Unknown ids give an empty string rather than null.
        /// </summary>
        public static string UnMap(int actionID)
        {
            string id;
            if (actionIDUnmap.TryGetValue(actionID, out id))
            {
                return id;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Flattens the top-level keys of the query or post data into string pairs. JSON object
        /// requests use their nodes directly; other requests are first turned into JSON with
        /// JsonObjectSerializer or JsonUtility, depending on UseJsonObjectSerializer. Data that is
        /// not a JSON object at the top level yields no pairs. When encrypted, each value is
        /// AES-encrypted on its own while keys stay plain.
        /// </summary>
        private List<KeyValuePair<string,string>> ToKVPList(bool query, WebRequestDataBase data, bool encrypted)
        {
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            JSONClass jc;
            if (data is WebRequestJsonObject)
            {
                WebRequestJsonObject jrc = data as WebRequestJsonObject;
                jc = (query) ? jrc.QueryValue as JSONClass : jrc.Value as JSONClass;
            }
            else
            {
                if (UseJsonObjectSerializer)
                {
                    jc = JsonObjectSerializer.Serialize(query?data.QueryData:data.PostData) as JSONClass;
                }
                else
                {
                	string content=JsonUtility.ToJson(query?data.QueryData:data.PostData);
                	jc=JSON.Parse(content) as JSONClass;
                }
            }
            if (jc != null)
            {
                foreach (KeyValuePair<string, JSONNode> entry in jc)
                {
                    JSONNode target = entry.Value;
					// Nested arrays and objects are stored through JSONNode's implicit string
					// conversion, and scalar data uses its Value text. Any other node that is not
					// JSONData is dropped.
					switch (target.Tag) {
						case JSONBinaryTag.Array:
						case JSONBinaryTag.Class:
							pairs.Add (new KeyValuePair<string, string>(entry.Key, entry.Value));
						break;
						default:
							JSONData scalar = target as JSONData;
							if (scalar != null) { 
								pairs.Add (new KeyValuePair<string, string>(entry.Key, scalar.Value));
							}
							break;
					}
                }
            }
            if (encrypted)
            {
                for (int i = 0; i < pairs.Count; i++)
                {
                    KeyValuePair<string, string> pair = pairs[i];
                    pairs[i] = new KeyValuePair<string, string>(pair.Key, Common.Cryptography.AES.Encrypt(pair.Value, aesCfg));
                }
            }
            return pairs;
        }
        /// <summary>
        /// Produces the whole query or post data as one JSON string, optionally AES-encrypted and
        /// then URL-escaped. Any exception is reported to OnError as IncorrectInputData and null is
        /// returned, which makes CreateProcess stop without sending.
        /// </summary>
        private string ToToken(bool query, WebRequestDataBase data, bool do_escape, bool encrypted)
        {
            try
            {
                string jsonstr = string.Empty;
                if (data is WebRequestJsonObject)
                {
                    WebRequestJsonObject jrc = data as WebRequestJsonObject;
                    jsonstr = (query) ? jrc.QueryValue.ToJSON(0) : jrc.Value.ToJSON(0);
                }
                else
                {
                    if (UseJsonObjectSerializer)
                    {
						jsonstr = JsonObjectSerializer.Serialize(query?data.QueryData:data.PostData).ToString();
                    }
                    else
                    {
						jsonstr = JsonUtility.ToJson(query?data.QueryData:data.PostData);
                    }
                }
                string enc_or_token = (encrypted) ? Common.Cryptography.AES.Encrypt(jsonstr, aesCfg) : jsonstr;
                return (do_escape) ? WWW.EscapeURL(enc_or_token) : enc_or_token;
            }
            catch (Exception e)
            {
                OnError.Invoke(JsonOperation_ErrorCode.IncorrectInputData, e.Message, null, data);
                return null;
            }
        }

        /// <summary>
        /// A null body, as from a HEAD request, is treated as "{}" and never decrypted. Decryption
        /// or conversion exceptions give null, which CreateProcess reports as
        /// ResponseDataFormatError.
        /// </summary>
        private WebResponseData FromToken(bool encrypted, string encryptedToken, int id, Dictionary<string, string> responseHeaders)
        {
            try
            {
                string json = (encryptedToken == null) ? "{}" : (encrypted) ? Common.Cryptography.AES.Decrypt(encryptedToken, aesCfg) : encryptedToken;
                return Convert(json, id, responseHeaders);
            }
            catch (Exception)
            {
                return null;
            }

        }
        protected void CreateProcessCoroutine(WebRequestDataBase data)
        {
            data.UserData = UserData;
            StartCoroutine(this.CreateProcess(data, URL, SubFolder, TokenName));
        }
        protected IEnumerator CreateProcess(WebRequestDataBase data, string url, string subFolder, string tokenName)
        {
            UnityWebRequest web = null;
            string add = string.Empty; // for http query
            // Builds the query suffix. ByToken sends all query data as one escaped token named
            // QUERY_TokenName, encrypted when QueryEncrypted is set. ByCollection sends one
            // key=value pair per top-level key, encrypting values when Encrypted is set. With
            // QUERY off the suffix stays empty.
            switch (QUERY_Mode)
            {
                case Json_QUERY_Mode.ByToken:
                    {
                        if (QUERY)
                        {
                            string query = ToToken(true, data, true, QueryEncrypted);
                            if (query == null)
                                yield break;
                            add = "?" + QUERY_TokenName + "=" + query;
                        }
                    }
                    break;
                case Json_QUERY_Mode.ByCollection:
                    {
                        if (QUERY)
                        {
                            add = "?";
                            int inc = 0;
                            List<KeyValuePair<string, string>> pairs = ToKVPList(true, data, Encrypted);
                            foreach (KeyValuePair<string, string> pair in pairs)
                            {
                                inc++;
                                string value = pair.Value;
                                // Pairs are joined with '&' and no trailing separator, so pairs
                                // (a,1) and (b,2) give "?a=1&b=2". Only the values are escaped;
                                // keys are inserted as they are.
                                if (inc == pairs.Count)
                                {
                                    add += pair.Key + "=" + WWW.EscapeURL(value);
                                }
                                else
                                {
                                    add += pair.Key + "=" + WWW.EscapeURL(value) + "&";
                                }
                            }
                            // With no pairs, the '?' is dropped too, leaving the URI as just URL
                            // plus SubFolder.
                            if (inc == 0)
                            {
                                add = string.Empty;
                            }
                        }
                    }
                    break;
                default:
                    OnError.Invoke(JsonOperation_ErrorCode.IncorrectInputData, "Incorrect settings", null, data);
                    yield break;
            }
            // Plain concatenation: URL "A", SubFolder "B" and query "?k=v" give "AB?k=v".
            string uri = url + subFolder + add;
            /// 初始化完整的Url
            switch (METHOD)
            {
                case Json_HTTP_METHOD.GET:
                    // ※.GET的方式不會解析Request,只認QueryData內的參數
                    web = UnityWebRequest.Get(uri);
                    break;
                case Json_HTTP_METHOD.POST:
                    switch (POST_Mode)
                    {
                        case Json_POST_Mode.ByToken:
                            {
                                // The whole post data becomes a single form field named tokenName,
                                // encrypted when Encrypted is set and not URL-escaped here.
                                string post = ToToken(false, data, false, Encrypted);
                                if (post == null)
                                    yield break;
                                WWWForm wwwForm = new WWWForm();
                                wwwForm.AddField(tokenName, post);
                                web = UnityWebRequest.Post(uri, wwwForm);
                            }
                            break;
                        case Json_POST_Mode.ByWWWForm:
                        case Json_POST_Mode.UploadFile:
                            {
                                // ByWWWForm and UploadFile share this path. Each top-level key
                                // becomes a form field, and each file becomes a binary part,
                                // encrypted as a whole with aesCfg when FileEncrypted is set.
                                WWWForm wwwForm = new WWWForm();
                                foreach (KeyValuePair<string, string> keypair in ToKVPList(false, data, Encrypted))
                                {
                                    wwwForm.AddField(keypair.Key, keypair.Value);
                                }
                                if (data.Files != null)
                                {
                                    foreach (WebRequestFile fileData in data.Files)
                                    {
                                        byte[] uploadBytes = (FileEncrypted) ? Common.Cryptography.AES.EncryptToBytes(fileData.Bytes, aesCfg) : fileData.Bytes;
                                        wwwForm.AddBinaryData(fileData.FieldName, uploadBytes, fileData.FileName, "application/octet-stream");
                                    }
                                }
                                web = UnityWebRequest.Post(uri, wwwForm);
                            }
                            break;
                        case Json_POST_Mode.ByRawData:
                            {
                                string post = ToToken(false, data, false, Encrypted);
                                if (post == null)
                                    yield break;
                                if (Encrypted)
                                {
                                    if (AddQuotationWhenByRawDataAndEncrypted)
                                    {
                                        post = "\"" + post + "\"";
                                    }
                                }
                                // 以body直傳。Ex. 字串 {"名稱":"值","名稱a":"值a"}
                                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                                byte[] post_bytes = encoding.GetBytes(post);
                                // The request is constructed directly, with a raw UTF-8 body typed
                                // application/json and a DownloadHandlerBuffer, which the response
                                // reading below needs.
                                web = new UnityWebRequest(uri, "POST");
                                UploadHandlerRaw upHandler = new UploadHandlerRaw(post_bytes);
                                upHandler.contentType = "application/json";
                                web.uploadHandler = upHandler;
                                DownloadHandlerBuffer downHandler = new DownloadHandlerBuffer();
                                web.downloadHandler = downHandler;
                            }
                            break;
                        default:
                            OnError.Invoke(JsonOperation_ErrorCode.IncorrectInputData, "Incorrect settings", null, data);
                            yield break;
                    }
                    break;
                case Json_HTTP_METHOD.PUT:
                    {
                        // PUT sends the same string as ByRawData, with the same optional quoting,
                        // through UnityWebRequest.Put.
                        string post = ToToken(false, data, false, Encrypted);
                        if (post == null)
                            yield break;
                        if (Encrypted)
                        {
                            if (AddQuotationWhenByRawDataAndEncrypted)
                            {
                                post = "\"" + post + "\"";
                            }
                        }
                        web = UnityWebRequest.Put(uri, post);
                    }
                    break;
                case Json_HTTP_METHOD.HEAD:
                    web = UnityWebRequest.Head(uri);
                    break;
                case Json_HTTP_METHOD.DELETE:
                    web = UnityWebRequest.Delete(uri);
                    // UnityWebRequest.Delete creates no download handler, and reading
                    // downloadHandler.text below needs one.
                    web.downloadHandler = new DownloadHandlerBuffer();
                    break;
            }
            // data.Headers is never null because its getter creates an empty dictionary, so
            // requests without headers pass through unchanged.
            foreach (KeyValuePair<string, string> kpair in data.Headers)
            {
                web.SetRequestHeader(kpair.Key, kpair.Value);
            }
            // These two flags are copied before the waits, so changing them while the request is
            // in flight does not change how this response is decoded. METHOD, by contrast, is read
            // again after the wait.
            bool responseEncrypted = ResponseEncrypted;
            bool binaryResponse = BinaryResponse;
            if (UseTimeOut)
            {
                // Inactivity timeout in unscaled real time. With TimeOutValue 5 and a start at 10
                // s, the deadline is 15 s; if progress rises at 13 s, it moves to 18 s.
                float endTime = Time.realtimeSinceStartup + TimeOutValue;
                float lastProgress = 0.0f;
                AsyncOperation async = web.Send();
                if (UseProgress)
                {
                    while (!async.isDone)
                    {
                        if (Time.realtimeSinceStartup >= endTime)
                        {
                            break;
                        }
                        if (lastProgress < async.progress)
                        {
                            lastProgress = async.progress;
                            endTime = Time.realtimeSinceStartup + TimeOutValue;
                        }
                        OnProgess.Invoke(async.progress);
                        yield return new WaitForEndOfFrame();
                    }
                }
                else
                {
                    while (!async.isDone)
                    {
                        if (Time.realtimeSinceStartup >= endTime)
                        {
                            break;
                        }
                        if (lastProgress < async.progress)
                        {
                            lastProgress = async.progress;
                            endTime = Time.realtimeSinceStartup + TimeOutValue;
                        }
                        yield return new WaitForEndOfFrame();
                    }
                }
                // A loop left by the deadline leaves the request unfinished; it is disposed and
                // TimeOut is reported.
                if (!web.isDone)
                {
                    web.Dispose();
                    OnError.Invoke(JsonOperation_ErrorCode.TimeOut, "time out", null, data);
                    yield break;
                }
            }
            else
            {
                // Without a timeout the coroutine waits until the send completes; the progress
                // branch polls once per frame, and the other simply yields the send operation.
                if (UseProgress)
                {
                    AsyncOperation async = web.Send();
                    while (!async.isDone)
                    {
                        OnProgess.Invoke(async.progress);
                        yield return new WaitForEndOfFrame();
                    }
                }
                else
                {
                    yield return web.Send();
                }
                
            }
            Byte[] bytesData = null;
            string responseToken = null;
            Dictionary<string, string> responseHeaders = web.GetResponseHeaders();
            // Any error text UnityWebRequest sets goes to OnError with the response headers, and
            // no body is parsed.
            if (!string.IsNullOrEmpty(web.error))
            {
                OnError.Invoke(JsonOperation_ErrorCode.WebError, web.error, responseHeaders, data);
                web.Dispose();
                yield break;
            }
            // HEAD reads no body. Its null responseToken becomes "{}" in FromToken, while a binary
            // HEAD response passes null bytes to ConvertBytes.
            if (METHOD != Json_HTTP_METHOD.HEAD)
            {
                if (binaryResponse)
                    bytesData = web.downloadHandler.data;
                else
                	responseToken = web.downloadHandler.text;
            }
            // Disposed before conversion, since the body has already been copied into bytesData or
            // responseToken.
            web.Dispose();
            WebResponseData response = (binaryResponse)
                ? ConvertBytes(responseEncrypted, bytesData, data.ResponseID, responseHeaders)
                : FromToken(responseEncrypted, responseToken, data.ResponseID, responseHeaders);
            if (response != null)
            {
                // The response carries the request's UserData and action ID into OnResponse.
                response.UserData = data.UserData;
                response.setActionID(data.ActionID);
            }
            else
            {
                OnError.Invoke(JsonOperation_ErrorCode.ResponseDataFormatError, "ResponseDataFormatError", responseHeaders, data);
                yield break;
            }
            OnResponse.Invoke(response);
            
        }
    }
    /// <summary>
    /// Web回應事件
    /// </summary>
    [Serializable]
    public class WebResponseEvent : UnityEvent<WebResponseData> { }
    /// <summary>
    /// Web發生錯誤的事件
    /// </summary>
    [Serializable]
    public class WebErrorEvent : UnityEvent<JsonOperation_ErrorCode, string, Dictionary<string, string>, WebRequestDataBase> { }
}
