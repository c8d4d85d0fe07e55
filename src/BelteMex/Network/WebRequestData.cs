/*
 * Request descriptions consumed by JsonOperation. WebRequestDataBase carries the action and
 * response ids, user data, files and headers, and exposes the data to send as PostData and
 * QueryData, which JsonOperation turns into query strings, form fields or JSON bodies. The generic
 * WebRequestContent classes supply that data either from one object or from separate query and
 * post objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SLua;
using BelteMex.PropertyDrawerLib;
namespace BelteMex.Network
{
	
    /// <summary>
    /// One form upload part: FieldName names the form field, FileName the part's file name and
    /// Bytes its content.
    /// </summary>
    [Serializable]
    [CustomLuaClass]
    public class WebRequestFile
    {
        public string FieldName;
        public string FileName;
        public byte[] Bytes;
        public WebRequestFile(string fieldName, string fileName, byte[] bytes)
        {
            this.FieldName = fieldName;
            this.FileName = fileName;
            this.Bytes = bytes;
        }
    }

    public abstract class WebRequestDataBase
    {
        public WebRequestDataBase()
        {

        }
        protected WebRequestDataBase(int actionID, int responseID)
        {
            this.actionID = actionID;
            this.responseID = responseID;
        }
        protected int actionID;
        protected int responseID;
        public virtual int ActionID
        {
            get
            {
                return actionID;
            }
        }
        public int ResponseID
        {
            get
            {
                return responseID;
            }
        }
        public System.Object UserData;
        public WebRequestFile[] Files;
        public abstract System.Object PostData
        {
            get;
        }
        public abstract System.Object QueryData
        {
            get;
        }
        protected Dictionary<string, string> headers;
        /// <summary>
        /// Never returns null, because a missing dictionary is created on first read; the internal
        /// setter accepts null.
        /// </summary>
        public Dictionary<string, string> Headers
        {
            get
            {
                if (headers == null)
                {
                    headers = new Dictionary<string, string>();
                }
                return headers;
            }
            internal set
            {
                headers = value;
            }
        }
    }

    /// <summary>
    /// One Data object serves as both post and query data, so query string and body carry the same
    /// fields.
    /// </summary>
    public class WebRequestContent<T> : WebRequestDataBase
    {
        public T Data;
        public WebRequestContent(int actionID, int responseID) : base(actionID, responseID)
        {
        }
        public override object PostData
        {
            get
            {
                return Data;
            }
        }
        public override object QueryData
        {
            get
            {
                return Data;
            }
        }
    }
    public class WebRequestContent<TQuery, TPost> : WebRequestDataBase
    {
        public TQuery Query;
        public TPost Post;
        public WebRequestContent(int actionID, int responseID) : base(actionID, responseID)
        {
        }
        public override object PostData
        {
            get
            {
                return Post;
            }
        }
        public override object QueryData
        {
            get
            {
                return Query;
            }
        }
    }
}
