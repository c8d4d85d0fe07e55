/*
 * A request whose query and post parts are JSON DOM nodes. The one-id form starts both parts as
 * empty objects and lets the caller fill the post part through the indexer.
 */
namespace BelteMex.Network
{
    public class WebRequestJsonObject : WebRequestDataBase
    {
        public WebRequestJsonObject(int id) : this(id, id, new JSONClass(), new JSONClass())
        {
        }
        public WebRequestJsonObject(int requestID, int responseID, JSONNode value) : this(requestID, responseID, new JSONClass(), value)
        {
        }
        public WebRequestJsonObject(int requestID, int responseID, JSONNode queryValue, JSONNode postValue) : base(requestID, responseID)
        {
            QueryValue = queryValue;
            Value = postValue;
        }
        /// <summary>
        /// The post part
        /// </summary>
        public JSONNode Value { get; private set; }
        public JSONNode QueryValue { get; private set; }
        public JSONNode this[string key]
        {
            set
            {
                Value[key] = value;
            }
        }
        public override object PostData
        {
            get
            {
                return Value;
            }
        }
        public override object QueryData
        {
            get
            {
                return QueryValue;
            }
        }
    }
}
