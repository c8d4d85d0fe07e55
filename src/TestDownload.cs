/*
 * A MonoBehaviour that registers itself with a WebActionController on Awake and, when Send is
 * called, asks that controller to run a query-based download of one file. Before the request goes
 * out, ProcessRequest writes the file's type name and ID into the query JSON. The returned bytes
 * and any error text are only written to the Unity log.
 */
using BelteMex.Network;
using EVVAVEX;
using System;
using UnityEngine;
public class TestDownload : MonoBehaviour, WebAction
{
    public WebActionController Controller;

    public enum Type
    {
        Map,
        Tip,
        Problem
    }

    public Type FileType;

    public long ID;

    public string Action
    {
        get
        {
            return "get_file";
        }
    }

    public int ActionID
    {
        get
        {
            return 1234;
        }
    }

    public object Param
    {
        get
        {
            return null;
        }
    }

    public bool Post
    {
        get
        {
            return false;
        }
    }

    public bool Query
    {
        get
        {
            return true;
        }
    }

    public bool Upload
    {
        get
        {
            return false;
        }
    }

    public bool Download
    {
        get
        {
            return true;
        }
    }

    public WebRequestFile[] UploadFiles
    {
        get
        {
            return null;
        }
    }

    public void Send()
    {
        // The controller is told which action to run by the fixed ActionID, 1234.
        Controller.Send(this.ActionID);
    }

    public void ProcessDownload(byte[] data, object param)
    {
        Debug.Log(data);
        if (data != null)
        {
            Debug.Log(data.Length);
        }
    }

    public void ProcessError(string error, object param)
    {
        Debug.Log("Error:" + error);
    }

    public void ProcessRequest(JSONNode qjson, JSONNode json, object param)
    {
        // A FileType outside the three enum members sets no type key, but the id is still added.
        switch (FileType)
        {
            case Type.Map:
                qjson["type"] = "ProblemManifest.CustomMap";
                break;
            case Type.Problem:
                qjson["type"] = "Problem.ProblemData";
                break;
            case Type.Tip:
                qjson["type"] = "Problem.TipData";
                break;
        }
        // The long ID goes out as a string, so ID 42 is sent as "42".
        qjson["id"] = new JSONData(ID.ToString());
    }

    public void ProcessResponse(JSONNode data, object param)
    {
    }

    void Awake()
    {
        // With no Controller assigned, the action is not registered.
        if (Controller)
        {
            Controller.AddAction(this);
        }
    }
}
