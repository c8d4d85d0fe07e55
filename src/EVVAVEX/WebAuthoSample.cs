/*
 * A WebAuthorization sample that appends every login, logout, register, upload, Hello and error
 * result to a UI Text. Answer files collect through OnReceiveUploadAnswer. UploadAnswer empties
 * that queue and sends the first file with four string IDs. OnUploadRequest then unpacks them by
 * position into the file list and query. Files must arrive before UploadAnswer is called, or
 * nothing is sent.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using BelteMex.Network;

namespace EVVAVEX
{
    /// <summary>
    /// Web範例 該範例使用hello與login搭配
    /// </summary>
    public class WebAuthoSample : WebAuthorization
    {
        public const int ID_Hello = 101;
        public const int ID_UploadAnswer = 102;

        public UnityEngine.UI.Text Text;

        List<WebRequestFile> answers = new List<WebRequestFile>();
        public void Test()
        {
            UnityEngine.Application.OpenURL(@"http://files.example:431/download/app_disc/app_setup.exe");
        }

        ///若login已登入完成 該事件不代表什麼事情
        protected override void OnLoginResult(bool suc, bool isEmailChecked, string reason, JSONNode json)
        {
            Text.text += "On Login. Json:" + json.ToString() + "\n";
        }

        protected override void OnLogoutResult(JSONNode json)
        {
            Text.text += "On Logout. Json:" + json.ToString() + "\n";
        }

        public void Hello()
        {
            // The two flags sit where the controller passes Query and Post, so this sends with
            // Query false and Post true. The reply arrives in OnOperationResponse under ID_Hello.
            OnOperation(false, true, ID_Hello, "Hello", null);
        }

        /// <summary>
        /// No action adds query or post fields here, so Hello goes out with none.
        /// </summary>
        protected override void OnOperationRequest(int action, JSONNode qjson, JSONNode json, params object[] param)
        {
            switch (action)
            {
                case ID_Hello:
                    break;
                default:
                    break;
            }
        }

        protected override void OnOperationResponse(int action, JSONNode json, params object[] param)
        {
            switch (action)
            {
                case ID_Hello:
                    Text.text += "Hello:" + json.ToString() + "\n";
                    break;
                case ID_UploadAnswer:
                    // Upload replies arrive through this handler under ID_UploadAnswer and are
                    // only logged.
                    OnUploadAnswerResponse(json);
                    break;
                default:
                    break;
            }
        }

        protected override void OnRegisterResult(bool suc, string reason, JSONNode json)
        {
            Text.text += "On Regisetr. Json:" + json.ToString() + "\n";
        }

        protected override void OnUploadResult(bool suc, string reason, JSONNode json)
        {
            Text.text += "Upload. Json:" + json.ToString() + "\n";
        }

        public override void OnWebError(string error, Dictionary<string, string> responseHeaders, WebRequestDataBase data)
        {
            Text.text += "Web error:" + error + " ID:" + data.ActionID + "\n";
        }

        public void OnReceiveUploadAnswer(string name, string type, byte[] data)
        {
            // Each file is queued under the form field "file" until UploadAnswer takes the batch.
            answers.Add(new WebRequestFile("file", name, data));
        }

        protected override void OnUploadRequest(int id, JSONNode queryJson, JSONNode postJson, List<WebRequestFile> uploadList, params object[] param)
        {
            switch(id)
            {
                case ID_UploadAnswer:
                    // The positions follow UploadAnswer's call. param[0] is the file, then
                    // problemID → pid, testID → tid, student_name → stu_name and school_id →
                    // stu_id.
                    uploadList.Add((WebRequestFile)param[0]);
                    Debug.Log(((WebRequestFile)param[0]).FileName);
                    queryJson["pid"] = (string)param[1];
                    queryJson["tid"] = (string)param[2];
                    queryJson["stu_name"] = (string)param[3];
                    queryJson["stu_id"] = (string)param[4];
                    break;
            }
        }
        
        public void UploadAnswer(string problemID , string testID , string student_name , string school_id)
        {
            // The queue is copied and cleared first, so later answers start a new batch. Only
            // files[0] travels with this request.
            WebRequestFile[] files = answers.ToArray();
            answers.Clear();
            if(files.Length > 0)
            {                
                OnUpload(true, ID_UploadAnswer, "upload_answer", files[0], problemID , testID, student_name , school_id);
            }
        }

        void OnUploadAnswerResponse(JSONNode json)
        {
            Debug.Log(json.ToString());
        }
    }
}
