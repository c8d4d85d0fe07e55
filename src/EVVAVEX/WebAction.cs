/*
 * Contract for one kind of web request, identified by ActionID and by an Action string. Flags
 * choose query, post, upload or download. The Process methods receive the request JSON, the parsed
 * response, the raw downloaded bytes or an error text, each together with a param object.
 */
using UnityEngine;

using BelteMex.Network;
using MiniJSON;
using NJson;
using BelteMex;
using System;

namespace EVVAVEX
{
    public interface WebAction
    {
        int ActionID { get; }
        string Action { get; }
        bool Query { get; }
        bool Post { get; }
        System.Object Param { get; }

        //UPLOAD
        bool Upload { get; }
        WebRequestFile[] UploadFiles { get; }

        //Download
        bool Download { get; }
                
        void ProcessRequest(JSONNode qjson, JSONNode json, System.Object param);
        void ProcessResponse(JSONNode data, System.Object param);
        void ProcessDownload(byte[] data, System.Object param);
        void ProcessError(string error, System.Object param);
    }

    /// <summary>
    /// Both IDs are fixed explicitly, so adding or reordering members does not change them.
    /// </summary>
    public enum WebAction_EVVAVEX : int
    {
        SEND_LICENSE_KEY = 1101,
        CHECK_SERVER_STATE = 1102,
    }
 }
