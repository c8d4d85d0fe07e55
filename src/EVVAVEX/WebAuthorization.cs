/*
 * An abstract base that sends login, register, logout, upload and generic requests through the
 * shared JsonOperation in Web, then routes replies by action ID to overridable hooks. Each request
 * method sets Web's mode fields, adds the stored ticket as a cookie header, lets subclasses fill
 * the JSON, raises OnRequestStart and then sends. Fields a method doesn't set keep whatever the
 * previous request left on Web. OnResponse records the ticket from login reply headers, and
 * OnError maps error codes to hooks.
 */
using UnityEngine;
using System.Collections.Generic;
using BelteMex.Network;
using System;
using UnityEngine.Events;
using System.Security.Cryptography;
using UnityEngine.UI;

namespace EVVAVEX
{
    public abstract class WebAuthorization : MonoBehaviour
    {
        /// <summary>
        /// The IDs 11 to 14 are routed to built-in handlers in OnResponse. Every other ActionID
        /// goes to OnOperationResponse, so subclass IDs should avoid these four.
        /// </summary>
        public const int ID_Register = 11;
        public const int ID_Login = 12;
        public const int ID_Logout = 13;
        public const int ID_Upload = 14;

        /// <summary>
        /// Compared case-insensitively through ToUpper against login reply headers.
        /// RequestCookieName is the header name used when sending the ticket.
        /// </summary>
        public string ResponseCookieName = "SET-COOKIE";
        public string RequestCookieName = "Cookie";
        public string UploadFileFiledName = "files";
        public JsonOperation Web;

        public UnityEvent OnRequestStart;

        /// <summary>
        /// Set from the login reply's cookie header and cleared by Logout. Any request that adds a
        /// cookie sends it as that header while it is non-null.
        /// </summary>
        [SerializeField]
        protected string m_Ticket;
        public string Ticket
        {
            get { return m_Ticket; }
            set { m_Ticket = value; }
        }

        public Json_POST_Mode DefaultPostMode = Json_POST_Mode.ByRawData;

        /// <summary>
        /// Subclasses fill the query and post JSON for OnOperation and handle replies whose ID
        /// isn't one of the built-in four. param is the object array passed to OnOperation.
        /// </summary>
        protected abstract void OnOperationRequest(int id, JSONNode queryJson, JSONNode postJson,params object[] param);
        protected abstract void OnOperationResponse(int id, JSONNode json,params object[] param);

        //------------------------------------------------------------------
        public virtual string GetDateTime()
        {
           // Local time in 24-hour form, ordered year/month/day.
           return System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
        }
        //------------------------------------------------------------------
        protected virtual void OnProcessPost(string action, JSONNode json)
        {
        }
    
        //------------------------------------------------------------------
        protected virtual void OnProcessQuery(string action, JSONNode json)
        {
        }
    
        //------------------------------------------------------------------
        public virtual void OnConnectTimeout(WebRequestDataBase data)
        {
        }
    
        //------------------------------------------------------------------
        public virtual void OnResponseFormatError(WebRequestDataBase data)
        {
        }
    
        //------------------------------------------------------------------
        public virtual void OnWebError(string error, Dictionary<string, string> responseHeaders, WebRequestDataBase data)
        {
        }
    
        //------------------------------------------------------------------
        protected virtual void OnUploadResult(bool suc, string reason, JSONNode json)
        {
        }
    
    
        //------------------------------------------------------------------
        protected virtual void OnProcessDownload(int id, byte[] data, params object[] param)
        {
        }
    
    
        //------------------------------------------------------------------
        protected virtual void OnLoginResult(bool suc, bool isEmailChecked, string reason, JSONNode json)
        {
        }
    
        //------------------------------------------------------------------
        protected virtual void OnRegisterResult(bool suc, string reason, JSONNode json)
        {
        }
    
        //------------------------------------------------------------------
        protected virtual void OnLogoutResult(JSONNode json)
        {
        }

        //------------------------------------------------------------------
        protected virtual void OnOperationRequestHeader(int id, Dictionary<string, string> headers)
        {
        }

        //------------------------------------------------------------------
        protected virtual void OnOperationResponseHeader(int id, Dictionary<string, string> headers)
        {
        }

        //------------------------------------------------------------------
        protected virtual void OnUploadRequest(int id, JSONNode queryJson, JSONNode postJson, List<WebRequestFile> uploadList, params object[] param)
        {
        }

        //------------------------------------------------------------------
        public virtual void OnOperation(bool query, bool post, int id, string action, params object[] param)
        {
            // A generic request: query on or off, GET or POST. The request body and headers come
            // from the subclass hooks.
            Web.QUERY = query;
            Web.QUERY_Mode = Json_QUERY_Mode.ByCollection;
            Web.METHOD = post ? Json_HTTP_METHOD.POST : Json_HTTP_METHOD.GET;
            Web.POST_Mode = DefaultPostMode;
            Web.BinaryResponse = false;
            // The action name becomes the path segment, so "items" is sent to "/items".
            Web.SubFolder = "/" + action;

            JSONClass jpost = new JSONClass();
            JSONClass jquery = new JSONClass();
            Dictionary<string, string> headers = new Dictionary<string, string>();
            if (m_Ticket != null)
            {
                headers.Add(RequestCookieName, m_Ticket);
            }
            // The header hook runs before the body hook, and both run before OnRequestStart, so
            // listeners see a request that is already built.
            OnOperationRequestHeader(id, headers);

            OnOperationRequest(id, jquery, jpost, param);
            OnRequestStart.Invoke();

            // OnResponse hands this back as data.UserData, cast to object[], for
            // OnOperationResponse and OnProcessDownload.
            Web.UserData = param;
            // The same id is used for both IDs, so the reply's ActionID matches what the subclass
            // sent.
            Web.JsonObjectRequest(id, id, jquery, jpost, headers);
        }

        //------------------------------------------------------------------
        public virtual void OnUpload(bool query, int id, string action, params object[] param)
        {
            // Like OnOperation, but always a POST upload. OnUploadRequest fills the file list as
            // well as the JSON.
            Web.QUERY = query;
            Web.QUERY_Mode = Json_QUERY_Mode.ByCollection;
            Web.METHOD = Json_HTTP_METHOD.POST;
            Web.POST_Mode = Json_POST_Mode.UploadFile;
            Web.BinaryResponse = false;
            Web.SubFolder = "/" + action;

            JSONClass jpost = new JSONClass();
            JSONClass jquery = new JSONClass();
            Dictionary<string, string> headers = new Dictionary<string, string>();
            if (m_Ticket != null)
            {
                headers.Add(RequestCookieName, m_Ticket);
            }
            OnOperationRequestHeader(id, headers);

            List<WebRequestFile> uploadList = new List<WebRequestFile>();
            OnUploadRequest(id, jquery, jpost,uploadList, param);

            OnRequestStart.Invoke();

            Web.UserData = param;
            Web.JsonObjectRequestUpload(id, id,jquery, jpost,uploadList.ToArray(), headers);
        }

        //------------------------------------------------------------------
        public void Logout()
        {
            // QUERY_Mode and POST_Mode are left as the last request set them.
            Web.QUERY = false;
            Web.METHOD = Json_HTTP_METHOD.GET;
            Web.BinaryResponse = false;
            Web.SubFolder = "/logout";

            Dictionary<string, string> headers = new Dictionary<string, string>();
            // The ticket is copied into the header before it is cleared, so the logout request
            // still carries it.
            if (m_Ticket != null)
            {
                headers.Add(RequestCookieName, m_Ticket);
            }
            // Cleared locally whatever the server answers.
            m_Ticket = null;

            JSONClass jpost = new JSONClass();
            OnProcessPost("logout", jpost);

            JSONClass jquery = new JSONClass();
            OnProcessQuery("logout", jquery);

            OnRequestStart.Invoke();

            Web.UserData = null;
            Web.JsonObjectRequest(ID_Logout, ID_Logout, jquery, headers);
        }

        //------------------------------------------------------------------
        public void Login(string username, string password)
        {
            // No cookie header is sent. A new ticket is taken from the reply in OnResponse.
            Web.QUERY = false;
            Web.METHOD = Json_HTTP_METHOD.POST;

            Web.POST_Mode = DefaultPostMode;
            Web.BinaryResponse = false;
            Web.SubFolder = "/login";

            JSONClass jpost = new JSONClass();

            jpost["username"] = username;
            jpost["password"] = password;

            OnProcessPost("login", jpost);
            OnRequestStart.Invoke();

            Web.UserData = null;
            Web.JsonObjectRequest(ID_Login, ID_Login, jpost);
        }

        //------------------------------------------------------------------
        protected virtual void OnLoginResult(JSONNode json)
        {
            // Only "success" and "fail" reach the hook. The email flag is true only when the field
            // equals the string "true".
            switch (json["result"].Value)
            {
                case "success":
                    OnLoginResult(true, json["email_confirmed"].Value == "true", null, json);
                    break;
                case "fail":
                    OnLoginResult(false, false, json["reason"].Value, json);
                    break;
            }
        }

        //------------------------------------------------------------------
        public void Register(string username, string password, string email)
        {
            Web.QUERY = false;
            Web.METHOD = Json_HTTP_METHOD.POST;

            Web.POST_Mode = DefaultPostMode;
            Web.BinaryResponse = false;
            Web.SubFolder = "/register";
            JSONClass jpost = new JSONClass();

            jpost["username"] = username;
            jpost["password"] = password;
            jpost["email"] = email;

            OnProcessPost("register", jpost);
            OnRequestStart.Invoke();

            Web.UserData = null;
            Web.JsonObjectRequest(ID_Register, ID_Register, jpost);
        }

        //------------------------------------------------------------------
        protected virtual void OnRegisterResult(JSONNode json)
        {
            // Any result other than "success" or "fail" calls no hook.
            switch (json["result"].Value)
            {
                case "success":
                    OnRegisterResult(true, null, json);
                    break;
                case "fail":
                    OnRegisterResult(false, json["reason"].Value, json);
                    break;
            }
        }

        //------------------------------------------------------------------
        public void OnReceiveUploadFile(string name, string type, byte[] data)
        {
            // Collects files under UploadFileFiledName until OnFinishUploadFile sends them as one
            // batch.
            uploadFiles.Add(new WebRequestFile(UploadFileFiledName, name, data));
        }

        //------------------------------------------------------------------
        public void OnFinishUploadFile()
        {
            WebRequestFile[] files = uploadFiles.ToArray();
            // Cleared before sending, so files received from now on start a new batch.
            uploadFiles.Clear();
            Upload(files);
        }

        //------------------------------------------------------------------
        List<WebRequestFile> uploadFiles = new List<WebRequestFile>();

        //------------------------------------------------------------------
        public void Upload(WebRequestFile[] files)
        {
            // QUERY is on, so the jquery filled by OnProcessQuery goes with the upload.
            Web.QUERY = true;
            Web.METHOD = Json_HTTP_METHOD.POST;

            Web.POST_Mode = Json_POST_Mode.UploadFile;
            Web.BinaryResponse = false;
            Web.SubFolder = "/upload";
            Dictionary<string, string> headers = new Dictionary<string, string>();

            if (m_Ticket != null)
            {
                headers.Add(RequestCookieName, m_Ticket);
            }

            JSONClass jquery = new JSONClass();
            OnProcessQuery("upload", jquery);

            JSONClass jpost = new JSONClass();
            OnProcessPost("upload", jpost);

            OnRequestStart.Invoke();

            Web.UserData = null;

            Web.JsonObjectRequestUpload(ID_Upload, ID_Upload, jquery, jpost, files, headers);
        }

        //------------------------------------------------------------------
        protected virtual void OnUploadResult(JSONNode json)
        {
            // Same success and fail routing as login and register.
            switch (json["result"].Value)
            {
                case "success":
                    OnUploadResult(true, null, json);
                    break;
                case "fail":
                    OnUploadResult(false, json["reason"].Value, json);
                    break;
            }
        }


        //------------------------------------------------------------------
        public void OnResponse(WebResponseData response)
        {
            // Replies that are not JSON objects are ignored.
            WebResponseJsonObject data = response as WebResponseJsonObject;
            if (data != null)
            {
                JSONNode json = data.Result;
                if (json != null)
                {
                    switch (data.ActionID)
                    {
                        case ID_Login:
                            // Takes the first header whose name matches regardless of case, even
                            // on a "fail" result. If none matches, the old ticket stays. This runs
                            // before OnLoginResult so the hook sees the new ticket.
                            foreach (var item in data.ResponseHeaders)
                            {
                                if (item.Key.ToUpper() == ResponseCookieName.ToUpper())
                                {
                                    m_Ticket = item.Value;
                                    break;
                                }
                            }
                            OnLoginResult(json);
                            break;
                        case ID_Register:
                            OnRegisterResult(json);
                            break;
                        case ID_Logout:
                            OnLogoutResult(json);
                            break;
                        case ID_Upload:
                            OnUploadResult(json);
                            break;
                        default:
                            OnOperationResponseHeader(data.ActionID, data.ResponseHeaders);
                            OnOperationResponse(data.ActionID, json, data.UserData as object[]);
                            break;
                    }
                }
                // Checked separately from the JSON, so one reply can reach both the JSON handler
                // and OnProcessDownload.
                if (data.Bytes != null)
                {
                    OnProcessDownload(data.ActionID, data.Bytes, data.UserData as object[]);
                }
            }
        }
        //------------------------------------------------------------------
        public void OnError(JsonOperation_ErrorCode code, string error, Dictionary<string, string> resHeader, WebRequestDataBase data)
        {
            // Error codes other than these three are ignored.
            switch (code)
            {
                case JsonOperation_ErrorCode.ResponseDataFormatError:
                    OnResponseFormatError(data);
                    break;
                case JsonOperation_ErrorCode.WebError:
                    OnWebError(error, resHeader, data);
                    break;
                case JsonOperation_ErrorCode.TimeOut:
                    OnConnectTimeout(data);
                    break;
            }
        }
    }
}
