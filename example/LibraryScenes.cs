// The library's demo scenes: DOTween demos (Tweens), the licence gate (Licence), web actions and account (Web), a command program (Program).
using System.Reflection;
using BelteMex.Network;
using BelteMex.ProgramTool.Command;
using EVVAVEX;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class LibraryScenes
{
	/// <summary>
	/// Basics gets two cubes six units apart, at x = -3 and x = 3, while Sequences gets a third
	/// cube left at the origin.
	/// </summary>
	public static void Tweens()
	{
		Basics basics = Kit.Add<Basics>("Basics");
		basics.cubeA = Kit.Obj("CubeA").transform;
		basics.cubeA.position = new Vector3(-3f, 0f, 0f);
		basics.cubeB = Kit.Obj("CubeB").transform;
		basics.cubeB.position = new Vector3(3f, 0f, 0f);
		Kit.Add<Sequences>("Sequences").target = Kit.Obj("Cube").transform;
	}

	// The gate on one object, its web part pointed at the licence server; one panel per display, the OK buttons
	// call OK() (the key panel's also SetLicenseKey(Key)); a pass opens Main.
	public static void Licence()
	{
		Transform canvas = Kit.UI("Canvas", null).transform;
		GameObject gate = Kit.Obj("Licence");
		// The web part and the verifier share the one "Licence" object, and the verifier reaches
		// the web part through its Web field.
		Json_EVVAVEX web = gate.AddComponent<Json_EVVAVEX>();
		EVVAVEX_Verify verify = gate.AddComponent<EVVAVEX_Verify>();
		verify.Web = web;
		web.InfoList = new[] { new Json_EVVAVEX.SecurityInfo { RSA_KEY = "" } };
		// There is a single URL entry, for state "App". Its base comes from Scenes.Server, so a
		// --server argument given before the scene loads redirects both the verify path and the
		// state path.
		web.URL_LIST = new[]
		{
			new Json_EVVAVEX.URL_ITEM { State = "App", URL = Scenes.Server, SubFolderVerify = "/licence/verify",
				SubFolderCheckState = "/licence/state", POST_MODE = Json_POST_Mode.ByRawData }
		};
		// The web part's raw responses go back to its own HandleResponse. Its errors, its parsed
		// responses and its state replies are routed to the matching handlers on the verifier.
		web.OnResponse.AddListener(web.HandleResponse);
		web.OnError.AddListener(verify.OnError);
		web.On_EVVAVEX_Response.AddListener(verify.OnResponse);
		web.On_STATE_Response.AddListener(verify.OnState);

		// names and texts are parallel arrays, so index i gives both the panel's name and its
		// text. That same index is the k that Panel(k) shows.
		string[] names = { "InputLicenseKey", "NetworkError", "IncorrectLicenseKey", "VerifySuccess" };
		string[] texts = { "Enter your licence key", "Network error, please retry", "Incorrect licence key", "Licence verified" };
		GameObject[] panels = new GameObject[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			panels[i] = Kit.UI(names[i], canvas, typeof(Text));
			panels[i].GetComponent<Text>().text = texts[i];
			panels[i].SetActive(false);
		}
		// The key input field is a child of panel 0, so it is visible only while InputLicenseKey
		// is the active panel.
		Kit.UI("Key", panels[0].transform, typeof(InputField));
		GameObject wait = Kit.UI("PleaseWait", canvas, typeof(Text));
		wait.GetComponent<Text>().text = "Please wait";
		wait.SetActive(false);
		// Panel(k) returns an action that activates panel k and deactivates every other panel. For
		// example, Panel(2) leaves only IncorrectLicenseKey active.
		UnityEngine.Events.UnityAction Panel(int k) { return () => { for (int i = 0; i < panels.Length; i++) panels[i].SetActive(i == k); }; }
		verify.OnDisplayInputLicenseKey.AddListener(Panel(0));
		verify.OnDisplayNetworkError.AddListener(Panel(1));
		verify.OnDisplayIncorrectLicenseKey.AddListener(Panel(2));
		verify.OnDisplayVerifySuccess.AddListener(Panel(3));
		// The please-wait event's bool argument goes straight to SetActive, so the event decides
		// both showing and hiding the wait text.
		verify.OnDisplayPleaseWait.AddListener(wait.SetActive);
		// The pass loads "Main", which Scenes.Register maps to MenuScenes.StartMenu.
		verify.FinalAction.AddListener(() => SceneManager.LoadScene("Main"));
	}

	// Controller: a WebActionController with the TestDownload action (Download); Sample: the account demo writing to Log.
	public static void Web()
	{
		Transform canvas = Kit.UI("Canvas", null).transform;
		GameObject controllerObject = Kit.Obj("Controller");
		WebActionController controller = controllerObject.AddComponent<WebActionController>();
		// Operation puts a JsonOperation on the controller's own object and routes its responses
		// and errors back to the controller.
		controller.Web = Operation(controllerObject, controller);
		TestDownload download = Kit.Add<TestDownload>("Download");
		download.Controller = controller;
		download.FileType = TestDownload.Type.Map;
		download.ID = 1;

		GameObject sampleObject = Kit.Obj("Sample");
		WebAuthoSample sample = sampleObject.AddComponent<WebAuthoSample>();
		// The sample gets its own JsonOperation on its own object, wired the same way as the
		// controller's.
		sample.Web = Operation(sampleObject, sample);
		sample.Text = Kit.UI("Log", canvas, typeof(Text)).GetComponent<Text>();
	}

	static JsonOperation Operation(GameObject on, WebAuthorization owner)
	{
		JsonOperation web = on.AddComponent<JsonOperation>();
		// GetField returns null when no non-public instance field has this name, and SetValue on
		// that null would then throw.
		typeof(JsonOperation).GetField("m_UseJsonObject", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(web, true);
		web.URL = Scenes.Server;
		web.OnResponse.AddListener(owner.OnResponse);
		web.OnError.AddListener(owner.OnError);
		return web;
	}

	// The saved program: n = 0; log = ""; while (n < 5) { n = n + 1; log = log + n; } Debug.Log(log);
	public static void Program()
	{
		ObjectCommand cmd = Kit.Add<ObjectCommand>("Program");
		cmd.OnBeforeSerialize();
		cmd.AddVariable("n", DataType.Integer);
		cmd.AddVariable("log", DataType.String);
		// Var builds a fresh read node on each call, so every use of a variable in the tree is its
		// own node.
		VariableNode Var(string name) { VariableNode v = new VariableNode(cmd).Default(); v.Name = name; return v; }
		OperatorNode Op(OperatorType t, CommandNode a, CommandNode b) { return new OperatorNode(cmd) { Operator = t, Item1 = a, Item2 = b }; }
		// Set reuses Var and marks the node as an assignment, with ValueToSet as the expression
		// stored.
		VariableNode Set(string name, CommandNode value) { VariableNode v = Var(name); v.IsSet = true; v.ValueToSet = value; return v; }
		DataNode five = new DataNode(cmd).Default(DataType.Integer);
		five.Value = 5;
		DataNode one = new DataNode(cmd).Default(DataType.Integer);
		one.Value = 1;

		StatementListNode body = new StatementListNode(cmd);
		// Trace of the loop: n runs 1, 2, 3, 4, 5 and log grows "1", "12", …, "12345". After the
		// fifth pass n < 5 fails, so Debug.Log prints "12345".
		body.Statements.Add(new ActionNode(cmd) { Action = Set("n", Op(OperatorType.Addition, Var("n"), one)) });
		body.Statements.Add(new ActionNode(cmd) { Action = Set("log", Op(OperatorType.Addition, Var("log"), Var("n"))) });
		OperationNode loop = new OperationNode(cmd).Default(OperationType.WhileLoop);
		loop.Condition = Op(OperatorType.LessThan, Var("n"), five);
		loop.Actions = body;

		MethodNode log = new MethodNode(cmd).Default();
		log.Object = new DataNode(cmd).DefaultType(typeof(Debug));
		// The method is picked by its signature string. Parameters[0] is assigned only after Bind
		// and InitValue.
		log.Bind("Void Log(System.Object)");
		log.InitValue();
		log.Parameters[0] = Var("log");
		StatementListNode root = new StatementListNode(cmd);
		root.Statements.Add(loop);
		root.Statements.Add(new ActionNode(cmd) { Action = log });
		cmd.Root = root;
		cmd.UpdateMode = UpdateMode.Start;
		// The closing serialize and deserialize pair round-trips the finished tree.
		cmd.OnBeforeSerialize();
		cmd.OnAfterDeserialize();
	}
}
