/*
 * Keeps registered WebAction objects by ID and passes each base-class callback (request, upload,
 * response, download, error) to the action with that ID. IDs with no action are ignored. Send
 * chooses the upload or operation path from action.Upload. The trailing arguments it passes,
 * action.Param and for uploads action.UploadFiles, are read back by index as param[0] and
 * param[1]. m_Ticket is set from a response header of CustomLoginID and cleared when
 * CustomLogoutID's request is built. Timeouts and format errors go to Inspector events instead of
 * actions.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using BelteMex.Network;

namespace EVVAVEX
{
    /// <summary>
    /// Web動作控制器 負責控制每個動作的派發 不繼承Web以避免複數物件出現
    /// </summary>
    public class WebActionController : WebAuthorization
    {
        /// <summary>
        /// Carries the action ID and the action's first user-data item. It is Serializable so
        /// listeners can be wired in the Inspector.
        /// </summary>
        [Serializable]
        public class ErrorEvent : UnityEvent<int, object>
        { }

        [UnityEngine.Tooltip("連線逾時的對應事件")]
        public ErrorEvent ConnectTimeout;
        [UnityEngine.Tooltip("回應格式錯誤的對應事件")]
        public ErrorEvent ResponseFormatError;

        [UnityEngine.Tooltip("login api的id 如果有login 需要指定此api來設定cookie")]
        public int CustomLoginID = -1;
        [UnityEngine.Tooltip("logout api的id 如果有logout 需要指定此api來清除cookie")]
        public int CustomLogoutID = -1;

        //动作对应
        Dictionary<int, WebAction> actions = new Dictionary<int, WebAction>();
        /// <summary>
        /// 建議不要自行實作 WebAction 這個應該只能包過來 直接連絡程式開發人員來統一處理
        /// </summary>
        /// <param name="action"></param>
        public void AddAction(WebAction action)
        {
            // A second action with an ID already used is dropped, so the first one registered
            // keeps the ID.
            if(!actions.ContainsKey(action.ActionID))
            {
                actions.Add(action.ActionID, action);
            }
        }

        /// <summary>
        /// 傳出請求 需要登入結果監聽OnLoginResult 
        /// </summary>
        /// <param name="actionID"></param>
        public void Send(int actionID)
        {
            WebAction action;
            // An unregistered actionID sends nothing.
            if (actions.TryGetValue(actionID, out action))
            {
                if (action.Upload)
                {
                    OnUpload(action.Query, action.ActionID, action.Action, action.Param, action.UploadFiles);
                }
                else
                {
                    OnOperation(action.Query, action.Post, action.ActionID, action.Action, action.Param);
                }
            }
        }

        protected override void OnOperationRequest(int id, JSONNode queryJson, JSONNode postJson, params object[] param)
        {
            WebAction action;
            if (actions.TryGetValue(id, out action))
            {
                // Web.BinaryResponse is one shared setting, so it is set again from each action's
                // Download flag as its request is built.
                Web.BinaryResponse = action.Download;
                action.ProcessRequest(queryJson, postJson, param[0]);
            }

            // The ticket is cleared when the logout request is built, not when its reply arrives.
            // This happens even if no action is registered for that ID.
            if (CustomLogoutID == id)
            {
                m_Ticket = null;
            }
        }

        protected override void OnUploadRequest(int id, JSONNode queryJson, JSONNode postJson, List<WebRequestFile> uploadList, params object[] param)
        {
            WebAction action;
            if (actions.TryGetValue(id, out action))
            {
                // param[1] is the UploadFiles array passed by Send; a null array adds no files.
                WebRequestFile[] files = (WebRequestFile[])param[1];
                if(files != null)
                    uploadList.AddRange(files);
                action.ProcessRequest(queryJson, postJson, param[0]);
            }
        }

        protected override void OnOperationResponse(int id, JSONNode json, params object[] param)
        {
            WebAction action;
            if (actions.TryGetValue(id, out action))
            {
                action.ProcessResponse(json, param[0]);
                
            }
        }

        protected override void OnOperationResponseHeader(int id, Dictionary<string, string> headers)
        {
            if(CustomLoginID == id)
            {
                // Header names are compared in upper case, so "Set-Cookie" matches "SET-COOKIE".
                // The first match is stored.
                foreach(var resp in headers)
                {
                    if(resp.Key.ToUpper() == ResponseCookieName.ToUpper())
                    {
                        m_Ticket = resp.Value;
                        break;
                    }
                }
            }
        }
        
        public override void OnWebError(string error, Dictionary<string, string> responseHeaders, WebRequestDataBase data)
        {
            WebAction action;
            if (actions.TryGetValue(data.ActionID, out action))
            {
                // Unlike timeouts, errors reach only a registered action; otherwise they are
                // dropped.
                action.ProcessError(error, (data.UserData as object[])[0]);
            }

        }

        
        public override void OnConnectTimeout(WebRequestDataBase data)
        {
            // Fires for every ID, registered or not. UserData is expected to be an object array
            // whose first item is the action's Param.
            ConnectTimeout.Invoke(data.ActionID, (data.UserData as object[])[0]);
        }

        public override void OnResponseFormatError(WebRequestDataBase data)
        {
            ResponseFormatError.Invoke(data.ActionID, (data.UserData as object[])[0]);
        }

        protected override void OnProcessDownload(int id, byte[] data, params object[] param)
        {
            WebAction action;
            if(actions.TryGetValue(id, out action))
            {
                action.ProcessDownload(data, param[0]);
            }
        }
    }

}
