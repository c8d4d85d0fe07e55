/*
 * Declares the contract for custom conversion between objects and JSONNode trees, together with
 * the enum codes that describe a web request. These codes say how a POST body or a query is built,
 * which HTTP verb is used, and which error a JSON operation ended with. Most of these enums carry
 * DoToLua.
 */
using UnityEngine;

using BelteMex;
using SLua;

namespace BelteMex.Network
{
    // 用于自定义regular转换规则
    public interface ICustomSerializer
    {
        JSONNode Serialize(object obj);
        object Deserialize(JSONNode data);
    }
    
    

    // Json operation error code definition
    [DoToLua]
    public enum JsonOperation_ErrorCode : int
    {
        // 没有错误
        NoError = 0,
        // Response data格式错误(对Json而言)
        ResponseDataFormatError = 1,
        // Web error
        WebError,
        // 请求超时
        TimeOut,
        // 输入的数据格式出错;
        IncorrectInputData,
    }

    /// <summary>
    /// Members after ByToken = 0 take implicit values: ByWWWForm is 1, ByRawData 2 and UploadFile
    /// 3. Inserting a member in the middle renumbers every member after it.
    /// </summary>
    [DoToLua]
    public enum Json_POST_Mode : int
    {
        /// <summary>
        /// 用当前登陆Token识别(最简单的方式)
        /// </summary>
        ByToken = 0,

        /// <summary>
        /// 构造类似于表单的方式。
        /// </summary>
        ByWWWForm,

        /// <summary>
        /// 采用raw format 对应POST时数据的格式.(一个对象User对应其Properties为数据)
        /// </summary>
        ByRawData,

        /// <summary>
        /// for upload form file.
        /// </summary>
        UploadFile,
    }

    [DoToLua]
    public enum Json_QUERY_Mode : int
    {
        /// <summary>
        /// 用当前登陆Token识别(最简单的方式)
        /// </summary>
        ByToken = 0,

        ByCollection,
    }

    /// <summary>
    /// The verbs are numbered explicitly from GET = 0 to DELETE = 4, so reordering the members does
    /// not change their stored values.
    /// </summary>
    [DoToLua]
    public enum Json_HTTP_METHOD : int
    {
        GET = 0,
        POST = 1,
        HEAD = 2,
        PUT = 3,
        DELETE = 4,
    }


    /// <summary>
    /// 网络请求响应动作
    /// </summary>
    public enum WebRequestAction : int
    {
        /// <summary>
        /// NONE is the only value declared here, as it is in WebResponseAction below.
        /// </summary>
        NONE = 0,
    }

    /// <summary>
    /// 网络请求后响应动作
    /// </summary>
    public enum WebResponseAction : int
    {
        NONE = 0,
    }   
}
