/*
 * A reply turned into an object of the given type: with JsonObjectSerializer when the serializer
 * argument is a boxed true, else with JsonUtility. An empty body gives null.
 */
using UnityEngine;

namespace BelteMex.Network
{
    public class WebResponseContent : WebResponseData
    {
        System.Type m_Type;
        public WebResponseContent(int id, System.Type type) : base(id)
        {
            m_Type = type;
        }
        public object Data { get; private set; }
        public override void OnProcessJSON(object serializer, string json)
        {
            if (serializer is bool && (bool)serializer)
            {
                JSONNode node = JSON.Parse(json);
                Data = node is null ? null : JsonObjectSerializer.Deserialize(node, m_Type);
            }
            else
            {
                Data = JsonUtility.FromJson(json, m_Type);
            }
        }
    }
}
