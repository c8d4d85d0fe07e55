/*
 * A reply read as a JSON DOM: Result is the parsed text body (null for an empty body and for
 * binary replies, which keep their bytes instead).
 */
namespace BelteMex.Network
{
    public class WebResponseJsonObject : WebResponseData
    {
        public WebResponseJsonObject(int id) : base(id)
        {
        }
        public JSONNode Result { get; private set; }
        /// <summary>
        /// Result[key]; a null node when there is no result object or no such key
        /// </summary>
        public JSONNode this[string key]
        {
            get
            {
                return Result is null ? new JSONData((string)null) : Result[key];
            }
        }
        public override void OnProcessJSON(object serializer, string json)
        {
            Result = JSON.Parse(json);
        }
    }
}
