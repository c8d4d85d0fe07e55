// The licence gate (job 16), the web account (job 17) and web actions (job 18), driven through the host's Licence and
// Web scenes against the server stand-in on a free loopback port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using EVVAVEX;
using Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test gets its own backend server and data folder, and Dispose puts back the static
/// EngineHost and Scenes settings it changed.
/// </summary>
public class WebSceneTests : SceneTest
{
    readonly BackendServer server = new BackendServer();
    /// <summary>
    /// A GUID in the folder name keeps runs from sharing files.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), "web-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Read when the instance is built, before the constructor points these settings elsewhere.
    /// </summary>
    readonly string oldData = EngineHost.DataFolder, oldServer = Scenes.Server;

    public WebSceneTests()
    {
        EngineHost.DataFolder = Path.Combine(data, "device");
        // Port 0 lets the system pick a free port. The server's files go under the test's own
        // folder.
        server.Start(0, Path.Combine(data, "server"));
        Scenes.Server = server.Url;
    }

    public override void Dispose()
    {
        base.Dispose();
        EngineHost.Reset();
        // The engine is reset and the server stopped before the folder is deleted recursively and
        // the saved settings are restored.
        server.Dispose();
        EngineHost.DataFolder = oldData;
        Scenes.Server = oldServer;
        Directory.Delete(data, true);
    }

    static bool Active(string name) { return Go(name).activeSelf; }

    // Steps frames until done (at most 10 s of real time: frames are paced while a request is in flight).
    static void WaitFor(Func<bool> done)
    {
        // 600 frames at most. The final assert turns a timeout into a failed test rather than a
        // silent pass.
        for (int i = 0; i < 600 && !done(); i++)
            EngineHost.Frame();
        Assert.True(done());
    }

    /// <summary>
    /// Tests count this text's lines split on newlines to see when a new answer has been logged.
    /// </summary>
    string Log { get { return Get<Text>("Log").text; } }

    // ---- job 16 ----

    [Fact]
    public void Licence_gate_sends_the_typed_key_and_shows_incorrect_licence_key_when_refused()
    {
        EngineHost.LoadScene("Licence");
        EngineHost.Frame();
        Assert.True(Active("InputLicenseKey"));
        // The key is typed with a dash. The server receives it as ABCD1234, with the dash removed.
        Host.Execute("type Key ABCD-1234");
        Host.Execute("call Licence SetLicenseKey Key");
        Host.Execute("call Licence OK");
        EngineHost.Frame();
        Assert.True(Active("PleaseWait"));
        WaitFor(() => Active("IncorrectLicenseKey"));
        Assert.False(Active("PleaseWait"));
        Assert.Equal("/licence/verify", server.LastRequest.Path);
        Assert.Equal("ABCD1234", server.LastRequest.Fields["licenseKey"]);
        Assert.Equal("stand-in-device-0001", server.LastRequest.Fields["deviceUUID"]);
        Assert.False(Get<EVVAVEX_Verify>("Licence").Valid);
        // A refused key is not stored on the device.
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "LicenseKey.dat")));

        // Pressing OK on the refusal returns to key input without leaving the scene.
        Host.Execute("call Licence OK");
        EngineHost.Frame();
        Assert.True(Active("InputLicenseKey"));
        Assert.Equal("Licence", EngineHost.ActiveScene);
    }

    [Fact]
    public void Licence_gate_shows_the_network_error_display_and_asks_again_after_OK()
    {
        // The listener takes a free port and is stopped straight away, so requests to that port
        // find nothing listening and end in the network error display.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Scenes.Server = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        EngineHost.LoadScene("Licence");
        Host.Execute("call Licence OK");
        WaitFor(() => Active("NetworkError"));
        Assert.False(Active("InputLicenseKey"));
        Host.Execute("call Licence OK");
        EngineHost.Frame();
        Assert.True(Active("InputLicenseKey"));
        Assert.Equal("Licence", EngineHost.ActiveScene);
    }

    [Fact]
    public void On_iOS_the_server_state_is_checked_first_and_its_answer_leaves_the_gate_closed()
    {
        // On the iPhone platform, loading the scene first asks /licence/state and shows the wait
        // display until the answer arrives.
        EngineHost.Platform = RuntimePlatform.IPhonePlayer;
        EngineHost.LoadScene("Licence");
        Assert.True(Active("PleaseWait"));
        WaitFor(() => Active("InputLicenseKey"));
        Assert.Equal("/licence/state", server.LastRequest.Path);
        Assert.False(Get<EVVAVEX_Verify>("Licence").UseCheat);
    }

    // ---- job 17 ----

    [Fact]
    public void Web_account_registers_logs_in_greets_uploads_and_logs_out()
    {
        EngineHost.LoadScene("Web");
        string[] steps =
        {
            "call Sample Register ann secret ann@example.com", "call Sample Login ann wrong", "call Sample Login ann secret",
            "call Sample Hello", "call Sample OnReceiveUploadFile notes.txt text hello", "call Sample OnFinishUploadFile", "call Sample Logout"
        };
        foreach (string step in steps)
        {
            int lines = Log.Split('\n').Length;
            // Each call answers with this prefix. The loop then waits until the log has gained a
            // line.
            Assert.StartsWith("called WebAuthoSample.", Host.Execute(step));
            // Staging the upload writes no log line, so there is nothing to wait for.
            if (step.EndsWith("OnReceiveUploadFile notes.txt text hello"))
                continue;
            WaitFor(() => Log.Split('\n').Length > lines);
        }
        string[] log = Log.Split('\n');
        Assert.Equal("On Regisetr. Json:{\"result\":\"success\"}", log[0]);
        Assert.Equal("On Login. Json:{\"result\":\"fail\",\"reason\":\"wrong username or password\"}", log[1]);
        Assert.StartsWith("On Login. Json:{\"result\":\"success\"", log[2]);
        Assert.Equal("Hello:{\"result\":\"success\",\"message\":\"Hello, ann\"}", log[3]);
        Assert.StartsWith("Upload. Json:{\"result\":\"success\"", log[4]);
        Assert.Equal("On Logout. Json:{\"result\":\"success\"}", log[5]);
        // The upload is stored on the server under the user's own folder.
        Assert.Equal("hello", File.ReadAllText(Path.Combine(server.DataDir, "uploads", "ann", "notes.txt")));
        Assert.Null(Get<WebAuthoSample>("Sample").Ticket);
    }

    // ---- job 18 ----

    [Fact]
    public void TestDownload_downloads_the_stored_file_and_a_missing_one_reaches_ProcessError()
    {
        Directory.CreateDirectory(Path.Combine(server.DataDir, "files", "ProblemManifest.CustomMap"));
        // The file holds the 8 characters of "map-data", which is the 8 the report check waits
        // for.
        File.WriteAllText(Path.Combine(server.DataDir, "files", "ProblemManifest.CustomMap", "1"), "map-data");
        EngineHost.LoadScene("Web");
        Host.Execute("call Download Send");
        WaitFor(() => reports.Contains("8"));
        Assert.Equal("GET", server.LastRequest.Method);
        Assert.Equal("/get_file", server.LastRequest.Path);
        Assert.Contains("System.Byte[]", reports);

        // For the Tip type the server has no file, so the request's 404 reaches the error report.
        Get<TestDownload>("Download").FileType = TestDownload.Type.Tip;
        Host.Execute("call Download Send");
        WaitFor(() => reports.Exists(r => r.StartsWith("Error:")));
        Assert.Equal("Problem.TipData", server.LastRequest.Fields["type"]);
        Assert.Contains(reports, r => r.StartsWith("Error:") && r.Contains("404"));
    }

    [Fact]
    public void WebAuthoSample_UploadAnswer_stores_the_answer_and_without_one_sends_nothing()
    {
        EngineHost.LoadScene("Web");
        Host.Execute("call Sample UploadAnswer p1 t1 Ann s1");
        EngineHost.Advance(0.5f);
        // With no answer staged, UploadAnswer sends no request at all within half a second.
        Assert.Null(server.LastRequest);

        Host.Execute("call Sample OnReceiveUploadAnswer answer.txt text 42");
        Host.Execute("call Sample UploadAnswer p1 t1 Ann s1");
        WaitFor(() => reports.Exists(r => r.StartsWith("{\"result\"")));
        Assert.Contains("{\"result\":\"success\",\"files\":[\"answer.txt\"]}", reports);
        // The folder name joins the fourth and third arguments with an underscore.
        Assert.Equal("42", File.ReadAllText(Path.Combine(server.DataDir, "answers", "p1", "t1", "s1_Ann", "answer.txt")));
    }

    // The requests' cipher reads back the whole message it wrote, the random IV in front skipped.
    [Fact]
    public void AES_reads_back_the_whole_message_it_wrote()
    {
        Common.Cryptography.AES.AESConfig config = new Common.Cryptography.AES.AESConfig();
        config.UseConfig1("0123456789abcdef0123456789abcdef");
        config.BlockSize = 128;
        config.Mode = System.Security.Cryptography.CipherMode.CBC;
        string json = "{\"result\":\"success\",\"message\":\"Hello, ann\"}";
        Assert.Equal(json, Common.Cryptography.AES.Decrypt(Common.Cryptography.AES.Encrypt(json, config), config));
    }
}
