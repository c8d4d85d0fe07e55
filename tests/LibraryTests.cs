/*
 * Exercises the entry types that call a named or signature-picked method on a component, plus
 * helper functions for version ordering, process output, product settings, paths, colours and app
 * settings. A fresh EngineHost and a new Target component are made for every test. Target's
 * methods keep counters or return fixed or derived values, so each call's effect can be checked
 * directly. Entries are configured through their public fields and then invoked, and the tests
 * also check the fallbacks when the method, component or signature does not line up.
 */
using System;
using BelteMex;
using BelteMex.PropertyDrawerLib;
using BelteMex.PropertyDrawerLib.MethodEntry;
using UnityEngine;
using Xunit;

public class LibraryTests
{
    /// <summary>
    /// Call target for the entries. Ping and Add change fields that the tests read back, and the
    /// other methods return fixed or input-derived results.
    /// </summary>
    public class Target : MonoBehaviour
    {
        public int Pings, Sum;
        public float Ratio = 1.5f;
        public void Ping() { Pings++; }
        public void Add(int n) { Sum += n; }
        public int Answer() { return 42; }
        public float GetRatio() { return Ratio; }
        public string Echo(string s) { return s + "!"; }
        public float Scale(float x, float y) { return x * y; }
        public T Pass<T>(T v) { return v; }
        public Transform Self() { return transform; }
    }

    readonly Target target;

    public LibraryTests()
    {
        EngineHost.Reset();
        // Runs once per test because xUnit builds a new class instance each time, so Pings and Sum
        // start at zero in every test.
        target = new GameObject("target").AddComponent<Target>();
    }

    [Fact]
    public void Action_and_function_entries_call_the_configured_methods()
    {
        var ping = new ActionEntry { CurrentComponent = target, TargetMethod = "Ping" };
        ping.Invoke();
        // A second path to the same method, turning a DelegateInformation into an Action. Both
        // calls land on Ping, so Pings reaches 2.
        new DelegateInformation { TargetBehaviour = target, TargetMethod = "Ping" }.DelegateMethod<Action>()();
        Assert.Equal(2, target.Pings);
        Assert.True(ping.IsEntrySet);
        new IntegerAction { CurrentComponent = target, TargetMethod = "Add" }.Invoke(5);
        Assert.Equal(5, target.Sum);
        Assert.Equal(42, new IntegerFunction { CurrentComponent = target, TargetMethod = "Answer" }.Invoke());
        Assert.Equal("hi!", new FunctionEntry<string, string> { CurrentComponent = target, TargetMethod = "Echo" }.Invoke("hi"));
        // UseGameObject binds to the component's GameObject.
        new BooleanAction { UseGameObject = true, CurrentComponent = target, TargetMethod = "SetActive" }.Invoke(false);
        Assert.False(target.gameObject.activeSelf);
    }

    [Fact]
    public void Entries_without_a_method_or_component_fall_back_to_defaults()
    {
        var none = new ActionEntry { CurrentComponent = target };
        none.Invoke();
        // A component with no method name leaves the entry unset, and invoking it does nothing.
        Assert.False(none.IsEntrySet);
        // With no component, function entries return the default of their return type, 0 for an
        // integer. DynamicEntry returns null when its method name does not resolve.
        Assert.Equal(0, new IntegerFunction { TargetMethod = "Answer" }.Invoke());
        Assert.Equal(0, new SingleReturnEntry { ReturnType = ArgType.Integer, TargetMethod = "Answer" }.Invoke());
        var missing = new DynamicEntry { CurrentComponent = target, TargetMethod = "Missing" };
        Assert.False(missing.IsEntrySet);
        Assert.Null(missing.Invoke());
        // The game-object flag without a component leaves an entry unset too.
        var noComponent = new ActionEntry { UseGameObject = true, TargetMethod = "SetActive" };
        noComponent.Invoke();
        Assert.False(noComponent.IsEntrySet);
        Assert.Null(new DynamicEntry { UseGameObject = true, TargetMethod = "SetActive" }.Invoke(true));
    }

    [Fact]
    public void SingleReturn_and_dynamic_entries_call_by_return_type_name_and_signature()
    {
        Assert.Equal(42, new SingleReturnEntry { CurrentComponent = target, TargetMethod = "Answer", ReturnType = ArgType.Integer }.Invoke());
        // WithInput passes Input as the single argument: Echo("yo") gives "yo!". For object
        // returns, ObjectType names the expected type by assembly-qualified name.
        Assert.Equal("yo!", new SingleReturnEntry { CurrentComponent = target, TargetMethod = "Echo", ReturnType = ArgType.String, WithInput = true, Input = "yo" }.Invoke());
        Assert.Same(target.transform, new SingleReturnEntry { CurrentComponent = target, TargetMethod = "Self", ReturnType = ArgType.Object, ObjectType = typeof(Transform).AssemblyQualifiedName }.Invoke());
        // Arguments are passed straight through, and the call resolves to Scale(2, 3), giving 6.
        Assert.Equal(6f, new DynamicEntry { CurrentComponent = target, TargetMethod = "Scale" }.Invoke(2f, 3f));
        // A signature picks the method whatever the name says.
        Assert.Equal(42, new DynamicEntry { CurrentComponent = target, TargetMethod = "Ping", MethodFeature = "Int32 Answer()" }.Invoke());
    }

    [Fact]
    public void MethodCommand_calls_with_stored_generic_and_entry_arguments()
    {
        var mul = new MethodCommand
        {
            CurrentComponent = target, TargetMethod = "Scale", MethodInfo = "Single Scale(Single, Single)", GenericTypes = new string[0],
            Arguments = new[]
            {
                new MethodCommandArgument { Type = ArgType.Float, FloatValue = 2f },
                new MethodCommandArgument { Type = ArgType.Float, FromFunctionReturn = true,
                    FunctionReturn = new SingleReturnEntry { CurrentComponent = target, TargetMethod = "GetRatio", ReturnType = ArgType.Float } },
            }
        };
        // The first argument is stored as 2. The second is taken from calling GetRatio, which
        // returns 1.5, so Scale gives 3.
        Assert.Equal(3f, mul.Invoke());
        // A stored signature that no longer matches a method calls nothing.
        mul.MethodInfo = "Single Scale(Int32, Int32)";
        // Called before the next Invoke, so the changed signature is the one that gets looked up.
        mul.reset();
        Assert.Null(mul.Invoke());
        var pass = new MethodCommand
        {
            CurrentComponent = target, TargetMethod = "Pass", MethodInfo = "T Pass[T](T)", IsGenericTypeMaked = true,
            GenericTypes = new[] { typeof(Vector3).AssemblyQualifiedName },
            Arguments = new[] { new MethodCommandArgument { Type = ArgType.Vector3, FloatValue = 1f, FloatValue2 = 2f, FloatValue3 = 3f } }
        };
        Assert.Equal(new Vector3(1f, 2f, 3f), pass.Invoke());
    }

    [Fact]
    public void Argument_types_map_to_and_from_system_types()
    {
        foreach (var type in new[] { typeof(string), typeof(int), typeof(bool), typeof(float), typeof(Vector2), typeof(Vector3), typeof(Color), typeof(Vector4), typeof(Transform) })
        {
            string name = null;
            // name is passed by ref. Whatever it receives is handed back to GetDataType, which
            // must rebuild the same system type.
            var arg = MethodCommandArgument.ReductionDataType(type, ref name);
            Assert.Equal(type, MethodCommandArgument.GetDataType(arg, name));
        }
    }

    [Fact]
    public void VersionCompare_orders_numbers_numerically_and_other_parts_as_text()
    {
        // Numeric parts compare as numbers: 10 beats 9 even though "10" sorts before "9" as text.
        Assert.True(AppUtility.VersionCompare("1.10.0", "1.9.5") > 0);
        Assert.True(AppUtility.VersionCompare("1.2", "1.3") < 0);
        Assert.Equal(0, AppUtility.VersionCompare("2.0.1", "2.0.1"));
        // Non-numeric parts compare as text, and a version that matches the other as far as it
        // goes but has more parts is the larger one.
        Assert.True(AppUtility.VersionCompare("1.b", "1.a") > 0);
        Assert.True(AppUtility.VersionCompare("1.0", "1.0.1") < 0);
        Assert.True(AppUtility.VersionCompare("2.1.0.3", "2.1") > 0);
    }

    [Fact]
    public void ExecuteProcess_returns_the_first_line_of_a_long_output()
    {
        // Runs on a task with a 20-second wait, so a call that hangs on a 200000-line output fails
        // the test instead of blocking it.
        var run = System.Threading.Tasks.Task.Run(() => AppUtility.ExecuteProcess("seq", "200000"));
        Assert.True(run.Wait(TimeSpan.FromSeconds(20)));
        Assert.Equal("1", run.Result);
    }

    [Fact]
    public void Product_variables_come_from_the_config_prefab_and_overrides()
    {
        var config = new GameObject("QCMenuResourceConfig");
        var command = config.AddComponent<BelteMex.ProgramTool.Command.ObjectCommand>();
        command.OnBeforeSerialize();
        command.AddVariable("GroupCode", "JR_East_Tokyo");
        EngineHost.RegisterResource("QCMenuResourceConfig", config);
        // Reads parts of the stored GroupCode variable by index. Index 1 yields a value and index
        // 3 yields an empty string.
        Assert.Equal("East", AppUtility.GetProductGroupCode(1));
        Assert.Equal("", AppUtility.GetProductGroupCode(3));
        // With no ProductVersion variable on the config, the default is returned. An override then
        // replaces it for later reads.
        Assert.Equal("Standard", AppUtility.GetProductVersion());
        AppUtility.OverrideProductVariable("ProductVersion", "Pro");
        Assert.Equal("Pro", AppUtility.GetProductVersion());
    }

    [Fact]
    public void GetParentFolder_drops_the_last_part_and_keeps_roots()
    {
        // The separator style of the input is kept, and a trailing separator is dropped before the
        // last part is removed.
        Assert.Equal("C:/data/app", AppUtility.GetParentFolder("C:/data/app/Data"));
        Assert.Equal("C:\\data", AppUtility.GetParentFolder("C:\\data\\app\\"));
        // Root folders are kept, "C:/" and "/", and a path with no separator has no parent, giving
        // an empty string.
        Assert.Equal("C:/", AppUtility.GetParentFolder("C:/data"));
        Assert.Equal("C:/", AppUtility.GetParentFolder("C:/"));
        Assert.Equal("/", AppUtility.GetParentFolder("/usr"));
        Assert.Equal("", AppUtility.GetParentFolder("file"));
    }

    [Fact]
    public void HSVToRGB_converts_hues_greys_and_black()
    {
        AssertColor(1f, 0f, 0f, AppUtility.HSVToRGB(0f, 1f, 1f));
        AssertColor(0f, 1f, 0f, AppUtility.HSVToRGB(1f / 3f, 1f, 1f));
        AssertColor(0f, 0f, 1f, AppUtility.HSVToRGB(2f / 3f, 1f, 1f));
        // Hue 0.5 at half saturation gives cyan mixed halfway to white.
        AssertColor(0.5f, 1f, 1f, AppUtility.HSVToRGB(0.5f, 0.5f, 1f));
        // Hue 1 wraps round to the same red as hue 0.
        AssertColor(1f, 0f, 0f, AppUtility.HSVToRGB(1f, 1f, 1f));
        // Zero saturation gives a grey equal to the value in every channel, and zero value gives
        // black whatever the hue.
        AssertColor(0.4f, 0.4f, 0.4f, AppUtility.HSVToRGB(0.7f, 0f, 0.4f));
        AssertColor(0f, 0f, 0f, AppUtility.HSVToRGB(0.7f, 1f, 0f));
    }

    static void AssertColor(float r, float g, float b, Color c)
    {
        // Compares to three decimal places, allowing for float rounding in the conversion.
        Assert.Equal(r, c.r, 3);
        Assert.Equal(g, c.g, 3);
        Assert.Equal(b, c.b, 3);
    }

    [Fact]
    public void GetAppVariable_reads_AppSettings()
    {
        // A known key returns its setting, and a missing key returns null rather than throwing.
        Assert.Equal("App", EVVAVEX.Util.GetAppVariable("State"));
        Assert.Null(EVVAVEX.Util.GetAppVariable("Missing"));
    }
}
