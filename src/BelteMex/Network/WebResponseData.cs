/*
 * What JsonOperation hands to its OnResponse listeners: the ids and user data of the request, the
 * reply headers, and the body, either as bytes (binary replies) or processed from its text by the
 * subclass.
 */
using System.Collections.Generic;

namespace BelteMex.Network
{
    public abstract class WebResponseData
    {
        protected WebResponseData(int responseID)
        {
            ResponseID = responseID;
        }
        public int ResponseID { get; private set; }
        public int ActionID { get; private set; }
        public void setActionID(int id)
        {
            ActionID = id;
        }
        public object UserData { get; set; }
        /// <summary>
        /// May be null when the reply had no headers
        /// </summary>
        public Dictionary<string, string> ResponseHeaders { get; set; }
        /// <summary>
        /// The body of a binary reply; null for a text reply
        /// </summary>
        public byte[] Bytes { get; private set; }
        public virtual void OnProcessBytes(byte[] bytes)
        {
            Bytes = bytes;
        }
        /// <summary>
        /// Processes a text reply; throws when the text is not what the subclass expects
        /// </summary>
        public abstract void OnProcessJSON(object serializer, string json);
    }
}
