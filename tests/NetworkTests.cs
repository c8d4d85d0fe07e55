// BelteMex.Network: JsonOperation's request forms against the loopback server (job 19), the JSON DOM
// and JsonObjectSerializer (job 20), and the rules and error paths they rest on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using BelteMex.Network;
using Server;
using UnityEngine;
using Xunit;

public class NetworkTests : IDisposable
{
    /// <summary>
    /// One loopback server per test instance; the constructor starts it with 0 and this instance's
    /// data folder, and Op reads its address back from server.Url.
    /// </summary>
    readonly BackendServer server = new BackendServer();
    /// <summary>
    /// The server's storage root: Seed writes under its files subfolder, and the upload test reads
    /// stored answers from its answers subfolder.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), "network-tests-" + Guid.NewGuid().ToString("N"));
    readonly List<WebResponseData> responses = new List<WebResponseData>();
    /// <summary>
    /// Every OnResponse and OnError event lands in one of these two lists, and Wait watches their
    /// combined count to see a request end.
    /// </summary>
    readonly List<(JsonOperation_ErrorCode Code, string Message)> errors = new List<(JsonOperation_ErrorCode, string)>();

    public NetworkTests()
    {
        // Resetting the host first means no objects or listeners from an earlier test are still
        // around when this test's operations run.
        EngineHost.Reset();
        server.Start(0, data);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        server.Dispose();
        Directory.Delete(data, true);
    }

    // A JsonOperation as the inspector would set it, its events recorded.
    JsonOperation Op(string subFolder, Json_HTTP_METHOD method, bool useJsonObject = true)
    {
        var op = new GameObject("web").AddComponent<JsonOperation>();
        // The private field is written through reflection by its name, so renaming it in
        // JsonOperation breaks every test in this class.
        typeof(JsonOperation).GetField("m_UseJsonObject", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(op, useJsonObject);
        op.URL = server.Url;
        op.SubFolder = subFolder;
        op.METHOD = method;
        op.OnResponse.AddListener(responses.Add);
        // Only the code and the message are kept; the headers and request passed to the listener
        // are dropped.
        op.OnError.AddListener((code, message, headers, request) => errors.Add((code, message)));
        return op;
    }

    // Steps the engine until the request ends (at most 10 s of real time).
    void Wait()
    {
        // Wait returns as soon as one more event arrives: with one response already recorded, seen
        // is 1 and frames run until the total reaches 2, or until 600 frames have passed.
        int seen = responses.Count + errors.Count;
        for (int i = 0; i < 600 && responses.Count + errors.Count == seen; i++)
            EngineHost.Frame();
    }

    /// <summary>
    /// Writes data/files/&lt;type&gt;/&lt;id&gt;; /get_file answers 404 for a type and id that were
    /// never seeded, as the error test shows.
    /// </summary>
    void Seed(string type, long id, string text)
    {
        Directory.CreateDirectory(Path.Combine(data, "files", type));
        File.WriteAllText(Path.Combine(data, "files", type, id.ToString()), text);
    }

    // ---- job 19: request forms, as the server receives them ----

    [Theory]
    [InlineData(Json_HTTP_METHOD.POST, Json_POST_Mode.ByToken, "application/x-www-form-urlencoded", false)]
    [InlineData(Json_HTTP_METHOD.POST, Json_POST_Mode.ByWWWForm, "application/x-www-form-urlencoded", false)]
    [InlineData(Json_HTTP_METHOD.POST, Json_POST_Mode.ByRawData, "application/json", true)]
    [InlineData(Json_HTTP_METHOD.PUT, Json_POST_Mode.ByRawData, "", true)]
    public void PostFormsCarryTheJsonMembers(Json_HTTP_METHOD method, Json_POST_Mode mode, string contentType, bool rawBody)
    {
        // An empty expected content type in the PUT row makes StartsWith pass for any value, so
        // that row only checks fields and body.
        var op = Op("/Hello", method);
        op.POST_Mode = mode;
        JSONNode post = JSON.Parse("{\"name\":\"Ann Lee & co\",\"n\":3,\"tags\":[1,\"x\"]}");

        // The first number comes back as ActionID and the second as ResponseID (7 and 8 below), so
        // the arguments run action first, response second.
        op.JsonObjectRequest(7, 8, post);
        Wait();

        ReceivedRequest got = server.LastRequest;
        Assert.Equal(method.ToString(), got.Method);
        Assert.Equal("/Hello", got.Path);
        Assert.Equal("", got.RawQuery);
        Assert.StartsWith(contentType, got.ContentType ?? "");
        // The server decodes the form or JSON body into Fields; the ampersand inside the value
        // must come through intact, not split the form.
        Assert.Equal("Ann Lee & co", got.Fields["name"]);
        Assert.Equal("3", got.Fields["n"]);
        Assert.Equal("[1,\"x\"]", got.Fields["tags"]); // a nested array travels as its JSON text
        if (rawBody)
            Assert.Equal(post.ToJSON(0), Encoding.UTF8.GetString(got.Body));
        var reply = Assert.IsType<WebResponseJsonObject>(Assert.Single(responses));
        Assert.Equal(8, reply.ResponseID);
        Assert.Equal(7, reply.ActionID);
        Assert.Equal("Hello, guest", reply["message"].Value);
        // BinaryResponse is left off here, so the reply carries parsed JSON and no raw bytes.
        Assert.Null(reply.Bytes);
    }

    [Theory]
    [InlineData(Json_QUERY_Mode.ByCollection, "q=a+b%26c&n=1")]
    [InlineData(Json_QUERY_Mode.ByToken, "token=%7b%22q%22%3a%22a+b%26c%22%2c%22n%22%3a1%7d")]
    public void GetSendsOnlyTheQuery(Json_QUERY_Mode mode, string rawQuery)
    {
        var op = Op("/Hello", Json_HTTP_METHOD.GET);
        op.QUERY = true;
        op.QUERY_Mode = mode;

        // With QUERY on, a GET sends only the first node: collection mode makes each member a form
        // pair (space as +, ampersand as %26), token mode sends the whole compact JSON as one
        // lower-case-escaped token value, and the second node never arrives.
        op.JsonObjectRequest(1, 1, JSON.Parse("{\"q\":\"a b&c\",\"n\":1}"), JSON.Parse("{\"ignored\":1}"));
        Wait();

        ReceivedRequest got = server.LastRequest;
        Assert.Equal("GET", got.Method);
        Assert.Equal(rawQuery, got.RawQuery);
        Assert.Equal("a b&c", got.Fields["q"]);
        Assert.False(got.Fields.ContainsKey("ignored"));
        // A GET must carry nothing in its body.
        Assert.Empty(got.Body);
        Assert.Single(responses);
    }

    [Fact]
    public void UploadSendsFieldsAndFilesAsMultipart()
    {
        var op = Op("/upload_answer", Json_HTTP_METHOD.POST);
        op.QUERY = true;
        op.POST_Mode = Json_POST_Mode.UploadFile;
        var query = new JSONClass();
        query["pid"] = "p1";
        query["tid"] = "t1";
        query["stu_name"] = "Bo";
        query["stu_id"] = "s9";
        var post = new JSONClass();
        post["note"] = "first try";
        // Zero, 255 and a CR LF pair are included so any text conversion on the way would change
        // the stored bytes.
        byte[] bytes = { 0, 1, 2, 255, 13, 10 };

        op.JsonObjectRequestUpload(102, 102, query, post, new[] { new WebRequestFile("file", "ans.bin", bytes) }, null);
        Wait();

        ReceivedRequest got = server.LastRequest;
        Assert.StartsWith("multipart/form-data", got.ContentType);
        // The query members travel in the URL in insertion order, while the post members and the
        // file travel as multipart parts.
        Assert.Equal("pid=p1&tid=t1&stu_name=Bo&stu_id=s9", got.RawQuery);
        Assert.Equal("first try", got.Fields["note"]);
        var file = Assert.Single(got.Files);
        Assert.Equal(("file", "ans.bin"), (file.Field, file.FileName));
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(data, "answers", "p1", "t1", "s9_Bo", "ans.bin")));
        Assert.Equal("success", ((WebResponseJsonObject)Assert.Single(responses))["result"].Value);
    }

    [Fact]
    public void HeadSendsHeadersAndReadsNoBody()
    {
        var op = Op("/Hello", Json_HTTP_METHOD.HEAD);

        // This overload takes a header dictionary instead of a second JSON node; its Cookie entry
        // must reach the server unchanged.
        op.JsonObjectRequest(5, 5, new JSONClass(), new Dictionary<string, string> { { "Cookie", "sid=abc" } });
        Wait();

        Assert.Equal(("HEAD", "sid=abc"), (server.LastRequest.Method, server.LastRequest.Cookie));
        var reply = (WebResponseJsonObject)Assert.Single(responses);
        // A HEAD reply has no body, so the result is an empty object, yet the headers still arrive
        // and are looked up by lower-case name.
        Assert.Equal("{}", reply.Result.ToJSON(0));
        Assert.Equal("application/json; charset=utf-8", reply.ResponseHeaders["content-type"]);
    }

    [Fact]
    public void DeleteReadsTheReply()
    {
        Op("/Hello", Json_HTTP_METHOD.DELETE).JsonObjectRequest(4, 4, new JSONClass());
        Wait();

        Assert.Equal("DELETE", server.LastRequest.Method);
        Assert.Equal("Hello, guest", ((WebResponseJsonObject)Assert.Single(responses))["message"].Value);
    }

    [Fact]
    public void SilentServerTimesOut()
    {
        // The listener is started but never accepts or answers, so the request hangs until the 0.5
        // s timeout; finally stops it even when an assertion fails.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            var op = Op("/x", Json_HTTP_METHOD.POST);
            op.URL = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
            op.UseTimeOut = true;
            op.TimeOutValue = 0.5f;

            op.JsonObjectRequest(1, 1, new JSONClass());
            Wait();

            Assert.Equal(JsonOperation_ErrorCode.TimeOut, Assert.Single(errors).Code);
            Assert.Empty(responses);
        }
        finally
        {
            silent.Stop();
        }
    }

    // ---- replies: errors reach OnError, bodies become response objects ----

    [Fact]
    public void HttpErrorReachesOnError()
    {
        var op = Op("/get_file", Json_HTTP_METHOD.GET);
        op.QUERY = true;

        // Nothing is seeded, so the server answers 404; the error arrives as WebError with the
        // status in its message and no response.
        op.JsonObjectRequest(1, 1, JSON.Parse("{\"type\":\"Problem.TipData\",\"id\":4}"), new JSONClass());
        Wait();

        var error = Assert.Single(errors);
        Assert.Equal(JsonOperation_ErrorCode.WebError, error.Code);
        Assert.Contains("404", error.Message);
        Assert.Empty(responses);
    }

    [Fact]
    public void BodyIsBytesWhenBinaryAndAFormatErrorWhenNotJson()
    {
        Seed("Problem.TipData", 4, "not json");
        var op = Op("/get_file", Json_HTTP_METHOD.GET);
        op.QUERY = true;
        JSONNode query = JSON.Parse("{\"type\":\"Problem.TipData\",\"id\":4}");

        // Two requests against the same seeded text: with BinaryResponse the raw bytes come back
        // and no parse is tried, without it the parse fails, giving one response and one
        // ResponseDataFormatError.
        op.BinaryResponse = true;
        op.JsonObjectRequest(1, 1, query, new JSONClass());
        Wait();
        op.BinaryResponse = false;
        op.JsonObjectRequest(1, 1, query, new JSONClass());
        Wait();

        var reply = (WebResponseJsonObject)Assert.Single(responses);
        Assert.Equal("not json", Encoding.UTF8.GetString(reply.Bytes));
        Assert.Null(reply.Result);
        Assert.Equal(JsonOperation_ErrorCode.ResponseDataFormatError, Assert.Single(errors).Code);
    }

    public class HelloReply
    {
        /// <summary>
        /// The public field names match the reply's JSON members result and message, which is how
        /// the serializer fills them.
        /// </summary>
        public string result;
        public string message;
    }

    [Fact]
    public void ContentReplyIsDeserializedToTheResponseType()
    {
        // Turning off the JSON object mode and setting UseJsonObjectSerializer with a ResponseType
        // makes the reply a WebResponseContent whose Data is that type.
        var op = Op("/Hello", Json_HTTP_METHOD.GET, useJsonObject: false);
        op.UseJsonObjectSerializer = true;
        op.ResponseType = typeof(HelloReply);

        op.JsonObjectRequest(3, 3, new JSONClass());
        Wait();

        var reply = Assert.IsType<WebResponseContent>(Assert.Single(responses));
        var hello = Assert.IsType<HelloReply>(reply.Data);
        Assert.Equal(("success", "Hello, guest"), (hello.result, hello.message));
    }

    [Fact]
    public void ResponseIndexerIsNullSafe()
    {
        var empty = new WebResponseJsonObject(1);
        // Both an empty text and a top-level array leave no object to index, yet reading a key
        // gives a null node instead of throwing; only the empty text leaves Result null.
        empty.OnProcessJSON(null, "");
        var array = new WebResponseJsonObject(1);
        array.OnProcessJSON(null, "[1]");

        foreach (var reply in new[] { empty, array })
        {
            Assert.Equal(JSONBinaryTag.NullValue, reply["code"].Tag);
            Assert.Equal("", reply["code"].Value);
            Assert.Null((string)reply["code"]);
        }
        Assert.Null(empty.Result);
    }

    // ---- job 20: JSON DOM ----

    [Fact]
    public void ParseAndWriteRoundTrip()
    {
        const string spaced = " { \"s\" : \"\\u6253 \\\"q\\\"\\n\\\\ \\/\" , \"a\" : [ 1 , -2.5e3 , true , null , { } ] , \"o\" : { \"k\" : [ ] } } ";

        JSONNode n = JSON.Parse(spaced);

        Assert.Equal("{\"s\":\"打 \\\"q\\\"\\n\\\\ /\",\"a\":[1,-2.5e3,true,null,{}],\"o\":{\"k\":[]}}", n.ToJSON(0));
        // ToString and ToJSON(0) must give the same compact text, so reparsing the output changes
        // nothing.
        Assert.Equal(n.ToJSON(0), JSON.Parse(n.ToString()).ToString());
        Assert.Equal("打 \"q\"\n\\ /", n["s"].Value);
        var a = Assert.IsType<JSONArray>(n["a"]);
        Assert.Equal(5, a.Count);
        Assert.Equal(("1", 1), (a[0].Value, a[0].AsInt));          // bare tokens keep their raw text
        Assert.Equal(("-2.5e3", -2500d), (a[1].Value, a[1].AsDouble));
        Assert.Equal(("true", true), (a[2].Value, a[2].AsBool));
        Assert.Equal(JSONBinaryTag.NullValue, a[3].Tag);
        Assert.Equal(JSONBinaryTag.Class, a[4].Tag);
        Assert.IsType<JSONClass>(n["o"].AsObject);
        // AsObject gives a JSONClass for an object and null for an array.
        Assert.Null(a.AsObject);
    }

    [Theory]
    [InlineData("{")]
    [InlineData("{\"a\":}")]
    [InlineData("{\"a\" 1}")]
    [InlineData("{a:1}")]
    [InlineData("[1,]")]
    [InlineData("[1 2]")]
    [InlineData("tru")]
    [InlineData("1x")]
    [InlineData("{\"a\":1}}")]
    [InlineData("\"open")]
    [InlineData("\"\\q\"")]
    [InlineData("\"\\u12\"")]
    public void MalformedTextThrows(string text)
    {
        // Each row breaks the grammar in its own way (unclosed object, missing value or colon,
        // bare key, trailing or missing comma, cut literal, junk after a number, extra brace, open
        // string, unknown or short escape) and must throw rather than return a partial node.
        Assert.Throws<FormatException>(() => JSON.Parse(text));
    }

    [Fact]
    public void BlankTextGivesNoNode()
    {
        // The is null pattern skips JSONNode's == operator, so it proves blank text gives a real
        // null reference, unlike a missing key below.
        Assert.True(JSON.Parse("") is null);
        Assert.True(JSON.Parse(" \n") is null);
    }

    [Fact]
    public void MissingKeysAndNullsAreNullNodes()
    {
        var jc = (JSONClass)JSON.Parse("{\"n\":null,\"s\":\"\"}");

        JSONNode missing = jc["nope"];
        Assert.False(missing is null);
        // A missing key returns a real node object that only compares equal to null through
        // JSONNode's == operator.
        Assert.True(missing == null);
        Assert.Equal((JSONBinaryTag.NullValue, ""), (missing.Tag, missing.Value));
        Assert.Null((string)missing);
        Assert.True(jc["n"] == null);
        Assert.True(jc["s"] != null);                      // an empty string is a value
        Assert.Equal(0, missing.AsInt);
        Assert.True(new JSONData(1)["x"] == null);          // a scalar has no keys

        jc["c"] = (string)null;
        jc.Add("d", null);
        var ja = new JSONArray();
        ja.Add(null);
        jc["e"] = ja;
        // A null string, an added null and a null array element all write as JSON null and still
        // count as members: n, s, c, d and e make 5.
        Assert.Equal("{\"n\":null,\"s\":\"\",\"c\":null,\"d\":null,\"e\":[null]}", jc.ToJSON(0));
        Assert.Equal(5, jc.Count);
    }

    [Fact]
    public void ObjectsKeepInsertionOrderAndTurnIntoTheirText()
    {
        var jc = new JSONClass();
        jc["z"] = "1";
        jc["a"] = new JSONData(2);
        jc["m"] = JSON.Parse("[true]");
        jc["z"] = new JSONData(false);                      // a key set again keeps its place

        var keys = new List<string>();
        foreach (var pair in jc)
            keys.Add(pair.Key + "=" + (string)pair.Value);

        // Casting a value to string gives its JSON text, so false, 2 and [true] appear exactly as
        // they would be written.
        Assert.Equal(new[] { "z=false", "a=2", "m=[true]" }, keys);
        Assert.Equal("{\"z\":false,\"a\":2,\"m\":[true]}", (string)jc);
        // Reading a key of a scalar gives a null node, but setting one throws
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new JSONData("v")["k"] = "x");
    }

    [Fact]
    public void NumbersIgnoreTheCurrentCulture()
    {
        CultureInfo before = CultureInfo.CurrentCulture;
        // German formatting uses a comma as the decimal separator, so 1.5f coming out as "1.5" and
        // "2.5" parsing to 2.5 show culture-independent formatting; finally restores the culture
        // for other tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal("[1.5,0.25,-3]", JsonObjectSerializer.Serialize(new object[] { 1.5f, 0.25d, -3 }).ToJSON(0));
            Assert.Equal(2.5f, ((JSONArray)JSON.Parse("[2.5]"))[0].AsFloat);
        }
        finally
        {
            CultureInfo.CurrentCulture = before;
        }
    }

    // ---- job 20: JsonObjectSerializer ----

    public class Upper : ICustomSerializer
    {
        /// <summary>
        /// Writes the string in upper case and reads it back in lower case, so "hey" goes out as
        /// "HEY" and returns as "hey".
        /// </summary>
        public JSONNode Serialize(object obj) { return new JSONData(((string)obj).ToUpperInvariant()); }
        public object Deserialize(JSONNode data) { return data.Value.ToLowerInvariant(); }
    }

    public class Inner
    {
        public double D;
    }

    public class Sample
    {
        /// <summary>
        /// Serialized in declaration order: public fields, the [Serialize] private field and the
        /// public property; the [Ignore] field, the plain private field and the get-only Hidden are
        /// absent from the expected text.
        /// </summary>
        public int I = 7;
        public string S;
        public bool B;
        public float F;
        public List<string> L;
        public Dictionary<string, int> Map;
        public int[] Arr;
        public Inner In;
        [Ignore] public int Skipped = 1;
        [Serialize] private int hidden;
        private int notSerialized;
        [Serialize(typeof(Upper))] public string Shout;
        public string Prop { get; set; }

        public int Hidden { get { return hidden; } }
        public Sample SetPrivate(int h, int n) { hidden = h; notSerialized = n; return this; }
    }

    [Fact]
    public void SerializerRoundTripsObjectsListsDictionariesAndCustomMembers()
    {
        var sample = new Sample
        {
            I = -4, S = "é \"x\"", B = true, F = 0.5f, L = new List<string> { "a", "b" }, Map = new Dictionary<string, int> { { "k", 2 } },
            Arr = new[] { 3, 4 }, In = new Inner { D = 1.25 }, Skipped = 9, Shout = "hey", Prop = "p",
        }.SetPrivate(11, 12);

        string text = JsonObjectSerializer.Serialize(sample).ToString();

        Assert.Equal("{\"I\":-4,\"S\":\"é \\\"x\\\"\",\"B\":true,\"F\":0.5,\"L\":[\"a\",\"b\"],\"Map\":{\"k\":2},\"Arr\":[3,4],"
            + "\"In\":{\"D\":1.25},\"hidden\":11,\"Shout\":\"HEY\",\"Prop\":\"p\"}", text);
        var back = JsonObjectSerializer.Deserialize<Sample>(JSON.Parse(text));
        Assert.Equal(text, JsonObjectSerializer.Serialize(back).ToString());
        // Skipped is not written, so it comes back as its initializer 1; hidden is restored to 11,
        // and Shout returns lower-cased through Upper.
        Assert.Equal((1, 11, "hey"), (back.Skipped, back.Hidden, back.Shout));
    }

    public enum Tint { Red, Green, Blue }

    public class Typed
    {
        public Tint Color;
        public ushort Port;
        public int? Count;
        public Dictionary<int, string> ById;
        public Dictionary<Tint, int> ByTint;
        public List<string> Names;
        public Inner[] Parts;
    }

    [Fact]
    public void SerializerRoundTripsEnumsUShortsNullablesKeyedDictionariesAndNullElements()
    {
        var typed = new Typed
        {
            Color = Tint.Blue, Port = 8080, Count = 5, ById = new Dictionary<int, string> { { 3, "c" } },
            ByTint = new Dictionary<Tint, int> { { Tint.Green, 1 } }, Names = new List<string> { "a", null }, Parts = new Inner[] { null },
        };

        string text = JsonObjectSerializer.Serialize(typed).ToString();

        // The enum value is written as its number (Blue is 2) but enum dictionary keys as names,
        // int keys become strings, and null list and array elements stay null.
        Assert.Equal("{\"Color\":2,\"Port\":8080,\"Count\":5,\"ById\":{\"3\":\"c\"},\"ByTint\":{\"Green\":1},\"Names\":[\"a\",null],\"Parts\":[null]}", text);
        Assert.Equal(text, JsonObjectSerializer.Serialize(JsonObjectSerializer.Deserialize<Typed>(JSON.Parse(text))).ToString());
    }

    [Fact]
    public void DeserializeKeepsDefaultsForMissingAndNullMembers()
    {
        var back = JsonObjectSerializer.Deserialize<Sample>(JSON.Parse("{\"S\":null,\"B\":true,\"extra\":1}"));

        Assert.Equal((7, null, true), (back.I, back.S, back.B));
        Assert.Null(back.L);
    }
}
