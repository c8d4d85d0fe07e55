/*
 * Builds command trees out of literal, variable, operator, method, constructor, flow and control
 * nodes owned by one ObjectCommand, then checks how those trees validate and run. Each test first
 * loads a scene through EngineHost, so components are set up as a scene file would set them up.
 * Helpers such as Lit, Op and Flow then create nodes against the shared cmd field, so NewCommand
 * must run before any of them. Check and Eval validate a tree before invoking it. CopyRecords
 * imitates a save and load by moving serialized fields into a fresh component. CommandBox and
 * CommandProbe are small targets whose static counters show which calls and constructions really
 * happened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BelteMex.ProgramTool.Command;
using BelteMex.Tween;
using UnityEngine;
using Xunit;

public class CommandBox
{
    /// <summary>
    /// Static, so it survives across tests. The constructor adds one to it on each construction,
    /// and the field-access test overwrites it through the command tree.
    /// </summary>
    public static int Made;
    public int N;
    public Vector3 V;
    public CommandBox(int n) { N = n; Made++; }
    public int Twice() { return N * 2; }
}

public static class CommandProbe
{
    /// <summary>
    /// Static, so EngineHost.Reset does not clear it. The short-circuit test sets it to zero itself
    /// before counting how many Hit calls a tree makes.
    /// </summary>
    public static int Hits;
    public static bool Hit(bool result) { Hits++; return result; }
}

// Job 22 (the command program) and the rules it rests on: operators, saved records, flow signals.
public class CommandTests
{
    /// <summary>
    /// Owner of every node the helpers below create. It is set by NewCommand, and a helper called
    /// before that would build nodes for a null command.
    /// </summary>
    ObjectCommand cmd;

    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with fresh engine state.
    /// Statics such as CommandBox.Made and CommandProbe.Hits are not reset here.
    /// </summary>
    public CommandTests() { EngineHost.Reset(); }

    // Builds objects inside a scene load, as a scene file would, so Awake and Start see them set up.
    static void InScene(Action build)
    {
        EngineHost.RegisterScene("CommandTests", build);
        EngineHost.LoadScene("CommandTests");
    }

    ObjectCommand NewCommand(string name)
    {
        // Stores the new component in cmd as well as returning it, which is how the node helpers
        // find their owner.
        cmd = new GameObject(name).AddComponent<ObjectCommand>();
        cmd.OnBeforeSerialize();
        return cmd;
    }

    // What the engine's serializer does between saving one component and loading another.
    static void CopyRecords(ObjectCommand src, ObjectCommand dst)
    {
        // Root and Variables are skipped, so the copy has to rebuild its tree and variables from
        // the copied records alone. This is what makes the save-and-load comparison meaningful.
        foreach (FieldInfo f in typeof(ObjectCommand).GetFields(BindingFlags.Public | BindingFlags.Instance))
            if (f.Name != "Root" && f.Name != "Variables") f.SetValue(dst, f.GetValue(src));
        // A record may hold the saving command itself, as the ForEach body's Lit(DataType.Object,
        // cmd) does. It is pointed at the copy so that the copy's program calls GetLocal on its
        // own loop item instead of on the source's.
        foreach (DataValue d in dst.DataRecords)
            if (ReferenceEquals(d.ObjValue, src)) d.ObjValue = dst;
        dst.OnAfterDeserialize();
    }

    /// <summary>
    /// The node is created with the default value for t, and then its Value is replaced with v.
    /// </summary>
    DataNode Lit(DataType t, object v) { var d = new DataNode(cmd).Default(t); d.Value = v; return d; }
    DataNode Int(int v) { return Lit(DataType.Integer, v); }
    DataNode Flt(float v) { return Lit(DataType.Float, v); }
    DataNode Str(string v) { return Lit(DataType.String, v); }
    DataNode Bool(bool v) { return Lit(DataType.Boolean, v); }
    DataNode TypeOf(Type t) { return new DataNode(cmd).DefaultType(t); }
    VariableNode Var(string n) { var v = new VariableNode(cmd).Default(); v.Name = n; return v; }
    /// <summary>
    /// The node writes ValueToSet into the variable n instead of reading it. It is built from Var,
    /// so it targets the same variable by name.
    /// </summary>
    VariableNode Set(string n, CommandNode value) { var v = Var(n); v.IsSet = true; v.ValueToSet = value; return v; }
    OperatorNode Op(OperatorType t, params CommandNode[] items)
    {
        // Item1 is always set from items[0], so an empty operand list throws here. Unary operators
        // pass one item, binary operators two, and Condition or the assign forms three.
        var o = new OperatorNode(cmd) { Operator = t, Item1 = items[0] };
        if (items.Length > 1) o.Item2 = items[1];
        if (items.Length > 2) o.Item3 = items[2];
        return o;
    }
    MethodNode Call(CommandNode obj, string signature, params CommandNode[] args)
    {
        var m = new MethodNode(cmd).Default();
        m.Object = obj;
        // Bind picks the method by its signature string, and InitValue prepares the node.
        // Arguments are written into Parameters only after both steps, slot by slot at the index
        // they were passed in.
        m.Bind(signature);
        m.InitValue();
        for (int i = 0; i < args.Length; i++) m.Parameters[i] = args[i];
        return m;
    }
    ActionNode Do(CommandNode c) { return new ActionNode(cmd) { Action = c }; }
    StatementListNode Block(params StatementNode[] s) { var b = new StatementListNode(cmd); b.Statements.AddRange(s); return b; }
    OperationNode Flow(OperationType t, CommandNode cond, StatementNode body, StatementNode elseBody = null)
    {
        var o = new OperationNode(cmd).Default(t);
        o.Condition = cond;
        o.Actions = body;
        if (elseBody != null) o.ElseActions = elseBody;
        return o;
    }
    ControlNode Ctl(ControlType t) { return new ControlNode(cmd) { Type = t }; }

    /// <summary>
    /// Clears any earlier result first, so IsValid reflects this validation only.
    /// </summary>
    static bool Check(CommandNode n) { n.ResetValidCheck(); n.Validate(); return n.IsValid; }
    /// <summary>
    /// Asserts validity before invoking, so a tree that fails validation fails the test instead of
    /// running.
    /// </summary>
    static object Eval(CommandNode n) { Assert.True(Check(n)); return n.Invoke(); }

    /// <summary>
    /// The expected results, traced: i goes 1, 2 (continue), 3, 4, 5, 6, 7, 8 (continue), then 9
    /// breaks. sum is 16, which is over 10, so msg is "big". The ForEach over xs appends 1, 2 and 3
    /// to s. kind "b" picks the B case. CommandBox(16).Twice() gives 32.
    /// </summary>
    StatementNode JobProgram()
    {
        foreach (string v in new[] { "i", "sum", "twice" }) cmd.AddVariable(v, DataType.Integer);
        foreach (string v in new[] { "s", "msg", "out" }) cmd.AddVariable(v, DataType.String);
        cmd.AddVariable("kind", "b");
        cmd.AddVariable("xs", new[] { 1, 2, 3 });
        // Inside the loop body the current element is read back by name through the command's
        // GetLocal, using the name given in ForeachItemName.
        var each = Flow(OperationType.ForEach, Var("xs"), Do(Set("s", Op(OperatorType.Addition, Var("s"),
            Call(Lit(DataType.Object, cmd), "System.Object GetLocal(System.String)", Str("x"))))));
        each.ForeachItemName = "x";
        // The body is null because a switch runs one SwitchItems entry picked by the value of
        // kind. A "default" key covers values that match no case.
        var sw = Flow(OperationType.Switch, Var("kind"), null);
        sw.SwitchItems["a"] = Do(Set("out", Str("A")));
        sw.SwitchItems["b"] = Do(Set("out", Str("B")));
        sw.SwitchItems["default"] = Do(Set("out", Str("?")));
        var box = new ConstructorNode(cmd).Default(typeof(CommandBox));
        // Constructor signatures use the ".ctor" name. Its single Int32 parameter is fed from sum,
        // so the box is built after the loop has finished summing.
        box.Bind("Void .ctor(Int32)");
        box.InitValue();
        box.Parameters[0] = Var("sum");
        return Block(
            Flow(OperationType.WhileLoop, Op(OperatorType.LessThan, Var("i"), Int(10)), Block(
                Do(Set("i", Op(OperatorType.Addition, Var("i"), Int(1)))),
                Flow(OperationType.If, Op(OperatorType.Equality, Op(OperatorType.Modulus, Var("i"), Int(2)), Int(0)), Ctl(ControlType.Continue)),
                Flow(OperationType.If, Op(OperatorType.GreaterThan, Var("i"), Int(7)), Ctl(ControlType.Break)),
                Do(Set("sum", Op(OperatorType.Addition, Var("sum"), Var("i")))))),
            Flow(OperationType.IfElse, Op(OperatorType.GreaterThan, Var("sum"), Int(10)), Do(Set("msg", Str("big"))), Do(Set("msg", Str("small")))),
            each, sw,
            Do(Set("twice", Call(box, "Int32 Twice()"))),
            Ctl(ControlType.Leave),
            Do(Set("out", Str("after leave"))));
    }

    [Fact]
    public void Job22_ProgramRunsOnStartAndTheSavedCopyGivesTheSameResults()
    {
        ObjectCommand src = null, copy = null;
        InScene(() =>
        {
            src = NewCommand("Program");
            src.Root = JobProgram();
            // With the Start mode the program runs when the scene's Start comes round, which is
            // why the asserts after InScene see finished values without any explicit Invoke.
            src.UpdateMode = UpdateMode.Start;
            // Writes the tree and variables into the component's serialized records, which
            // CopyRecords then moves to the copy.
            src.OnBeforeSerialize();
            copy = new GameObject("Copy").AddComponent<ObjectCommand>();
            CopyRecords(src, copy);
        });
        // Both the built program and the one rebuilt from records must give identical variable
        // values.
        foreach (ObjectCommand c in new[] { src, copy })
        {
            Assert.True(c.Root.IsValid);
            Assert.Equal(9, c.GetInt("i"));       // 9 > 7 breaks the loop
            Assert.Equal(16, c.GetInt("sum"));    // 1 + 3 + 5 + 7: even numbers continue
            Assert.Equal("big", c.GetString("msg"));
            Assert.Equal("123", c.GetString("s"));
            Assert.Equal("B", c.GetString("out")); // Leave stops before "after leave"
            Assert.Equal(32, c.GetInt("twice"));
        }
    }

    [Fact]
    public void UpdateModes_RunTheProgramFromTheEngineLoop()
    {
        InScene(() =>
        {
            NewCommand("Counter").AddVariable("n", DataType.Integer);
            cmd.Root = Do(Set("n", Op(OperatorType.Addition, Var("n"), Int(1))));
            // UpdateMode is a flag set: Start gives the first increment when the scene starts, and
            // Update adds one more per frame.
            cmd.UpdateMode = UpdateMode.Start | UpdateMode.Update;
        });
        Assert.Equal(1, cmd.GetInt("n"));
        int frame = Time.frameCount;
        EngineHost.Advance(0.1f);
        // One increment from Start plus one for each frame that Advance ran.
        Assert.Equal(1 + Time.frameCount - frame, cmd.GetInt("n"));
        int n = cmd.GetInt("n");
        // None clears both flags, so further frames leave n unchanged.
        cmd.UpdateMode = UpdateMode.None;
        EngineHost.Advance(0.1f);
        Assert.Equal(n, cmd.GetInt("n"));
    }

    [Fact]
    public void SavedValues_KeepEveryDataTypeAndEnumType()
    {
        ObjectCommand copy = null;
        Transform t = null;
        var values = new Dictionary<string, object>
        {
            { "int", 7 }, { "float", 1.25f }, { "double", 0.1 }, { "bool", true }, { "str", "text" },
            { "v2", new Vector2(1, 2) }, { "v3", new Vector3(1, 2, 3) }, { "v4", new Vector4(1, 2, 3, 4) },
            { "color", new Color(0.5f, 0.25f, 1, 1) }, { "rect", new Rect(1, 2, 3, 4) }, { "enum", RunState.End },
            { "type", typeof(CommandBox) }, { "list", new List<int> { 4, 5 } },
        };
        InScene(() =>
        {
            NewCommand("Values");
            // AddVariable infers each variable's DataType from the runtime type of the value.
            foreach (var kv in values) cmd.AddVariable(kv.Key, kv.Value);
            t = new GameObject("Target").transform;
            cmd.AddVariable("obj", t);
            cmd.AddVariable("typeObj", new TypeObject(typeof(int)));
            // A long and an ArrayList have no specific DataType of their own and are stored as
            // SystemObject. The typed List<int> maps to IList.
            cmd.AddVariable("long", 5L);
            cmd.AddVariable("arrayList", new ArrayList());
            cmd.OnBeforeSerialize();
            copy = new GameObject("Copy").AddComponent<ObjectCommand>();
            CopyRecords(cmd, copy);
        });
        Assert.Equal(DataType.String, cmd.GetVariableType("str"));
        Assert.Equal(DataType.Object, cmd.GetVariableType("obj"));
        Assert.Equal(DataType.IList, cmd.GetVariableType("list"));
        Assert.Equal(DataType.SystemObject, cmd.GetVariableType("long"));
        Assert.Equal(DataType.SystemObject, cmd.GetVariableType("arrayList"));
        foreach (var kv in values)
        {
            // Equality here covers value types, strings, the Type and the list. The same kind of
            // variable must come back after the copy as well.
            Assert.Equal(kv.Value, copy.GetVariable(kv.Key));
            Assert.Equal(cmd.GetVariableType(kv.Key), copy.GetVariableType(kv.Key));
        }
        // The enum keeps its own type through the copy instead of coming back as a bare integer.
        Assert.IsType<RunState>(copy.GetVariable("enum"));
        // Engine objects come back as the same instance, not as a new object.
        Assert.Same(t, copy.GetVariable("obj"));
        Assert.Equal(typeof(int), ((TypeObject)copy.GetVariable("typeObj")).Type);
    }

    [Fact]
    public void Operators_PromoteNumbersConcatenateStringsAndUseOpMethods()
    {
        InScene(() => NewCommand("Ops"));
        var add = Op(OperatorType.Addition, Int(2), Int(3));
        // Two Integer operands stay Integer, and ReturnType reports int before any promotion.
        Assert.Equal(5, Eval(add));
        Assert.Equal(typeof(int), add.ReturnType);
        // Mixing int and float promotes to float: 1 + 2.5 gives 3.5f.
        Assert.Equal(3.5f, Eval(Op(OperatorType.Addition, Int(1), Flt(2.5f))));
        // Integer division truncates, so 7 / 3 gives 2. Division by zero follows C#: a float
        // operand gives Infinity, but all-int operands throw DivideByZeroException.
        Assert.Equal(2, Eval(Op(OperatorType.Division, Int(7), Int(3))));
        Assert.Equal(float.PositiveInfinity, Eval(Op(OperatorType.Division, Flt(1), Int(0))));
        Assert.Throws<DivideByZeroException>(() => Eval(Op(OperatorType.Division, Int(1), Int(0))));
        Assert.Equal(-4, Eval(Op(OperatorType.UnaryNegation, Int(4))));
        Assert.Equal(true, Eval(Op(OperatorType.LessThan, Int(2), Lit(DataType.Double, 2.5))));
        // A string with any operand concatenates, so "n=" + 1 gives "n=1".
        Assert.Equal("n=1", Eval(Op(OperatorType.Addition, Str("n="), Int(1))));
        cmd.AddVariable("nil", DataType.String);
        cmd.SetString("nil", null);
        // A null string variable acts as empty in concatenation, so null + "x" gives "x".
        Assert.Equal("x", Eval(Op(OperatorType.Addition, Var("nil"), Str("x"))));
        // Operators defined as methods on the operand types are used, so a float times a Vector3
        // scales each component.
        Assert.Equal(new Vector3(2, 4, 6), Eval(Op(OperatorType.Multiply, Flt(2), Lit(DataType.Vector3, new Vector3(1, 2, 3)))));
        Assert.Equal(new Vector3(-1, 0, 0), Eval(Op(OperatorType.UnaryNegation, Lit(DataType.Vector3, Vector3.right))));
        Assert.Equal(true, Eval(Op(OperatorType.Equality, Str("ab"), Op(OperatorType.Addition, Str("a"), Str("b")))));
        Assert.Equal(6, Eval(Op(OperatorType.BitwiseOr, Int(4), Int(2))));
        Assert.Equal(true, Eval(Op(OperatorType.ExclusiveOr, Bool(true), Bool(false))));
        Assert.Equal(12, Eval(Op(OperatorType.LeftShift, Int(3), Int(2))));
        Assert.Equal(false, Eval(Op(OperatorType.LogicalNot, Bool(true))));
        var e = Lit(DataType.Enum, RunState.Running);
        // Bitwise operators on enum operands keep the enum type.
        Assert.Equal(RunState.Running | RunState.End, Eval(Op(OperatorType.BitwiseOr, e, Lit(DataType.Enum, RunState.End))));
        Assert.Equal(true, Eval(Op(OperatorType.Inequality, e, Lit(DataType.Enum, RunState.Start))));
        // UnityEngine.Object's == makes a destroyed object equal null.
        cmd.AddVariable("go", new GameObject("Gone"));
        var isNull = Op(OperatorType.Equality, Var("go"), new DataNode(cmd).Default(DataType.Object));
        Assert.Equal(false, Eval(isNull));
        UnityEngine.Object.DestroyImmediate(cmd.GetGameObject("go"));
        // Invoked again without re-validating. The same tree now sees the destroyed GameObject as
        // equal to null.
        Assert.Equal(true, isNull.Invoke());
    }

    [Fact]
    public void Operators_ShortCircuitAndConditionEvaluateOnlyWhatIsNeeded()
    {
        InScene(() => NewCommand("Lazy"));
        // Builds a static call to CommandProbe.Hit, which counts itself and returns r. This makes
        // it visible whether an operand was evaluated at all.
        Func<bool, MethodNode> hit = r => Call(TypeOf(typeof(CommandProbe)), "Boolean Hit(Boolean)", Bool(r));
        CommandProbe.Hits = 0;
        // A false left side of LogicalAnd, and a true left side of LogicalOr, decide the result,
        // so the right-hand call is skipped and Hits stays 0.
        Assert.Equal(false, Eval(Op(OperatorType.LogicalAnd, Bool(false), hit(true))));
        Assert.Equal(true, Eval(Op(OperatorType.LogicalOr, Bool(true), hit(true))));
        Assert.Equal(0, CommandProbe.Hits);
        // Here the left side does not decide the result, so Hit runs once.
        Assert.Equal(true, Eval(Op(OperatorType.LogicalAnd, Bool(true), hit(true))));
        // BitwiseAnd on booleans does not short-circuit, so Hit runs even though the left side is
        // false, which brings the count to 2.
        Assert.Equal(false, Eval(Op(OperatorType.BitwiseAnd, Bool(false), hit(true))));
        Assert.Equal(2, CommandProbe.Hits);
        // Condition is the ternary: only the branch picked by Item1 runs, so Hits rises by one,
        // not two.
        var cond = Op(OperatorType.Condition, Bool(true), hit(true), hit(false));
        Assert.Equal(true, Eval(cond));
        // ReturnType is the shared type of the two branches.
        Assert.Equal(typeof(bool), cond.ReturnType);
        Assert.Equal(3, CommandProbe.Hits);
    }

    [Fact]
    public void Operators_ReadAndAssignFieldsAndCastTypes()
    {
        InScene(() => NewCommand("Fields"));
        cmd.AddVariable("box", new CommandBox(4));
        cmd.AddVariable("v", new Vector3(1, 2, 3));
        Assert.Equal(4, Eval(Op(OperatorType.FieldAccess, Var("box"), Str("N"))));
        // The assigning forms return the value that was written.
        Assert.Equal(9, Eval(Op(OperatorType.FieldAccessAssign, Var("box"), Str("N"), Int(9))));
        Assert.Equal(9, ((CommandBox)cmd.GetVariable("box")).N);
        // A struct variable is written in place: v.x = 5 changes the variable.
        Eval(Op(OperatorType.FieldAccessAssign, Var("v"), Str("x"), Flt(5)));
        Assert.Equal(new Vector3(5, 2, 3), cmd.GetVector3("v"));
        Assert.Equal(Mathf.PI, Eval(Op(OperatorType.StaticFieldAccess, TypeOf(typeof(Mathf)), Str("PI"))));
        Assert.Equal(Vector3.up, Eval(Op(OperatorType.StaticFieldAccess, TypeOf(typeof(Vector3)), Str("up"))));
        // CommandBox's constructor also changes Made, so the test checks the exact value assigned
        // instead of a count.
        Eval(Op(OperatorType.StaticFieldAccessAssign, TypeOf(typeof(CommandBox)), Str("Made"), Int(40)));
        Assert.Equal(40, CommandBox.Made);
        // TypeCast follows C# explicit conversion: the float 2.9 truncates to the int 2, and an
        // int converts to the enum value.
        Assert.Equal(2, Eval(Op(OperatorType.TypeCast, Flt(2.9f), TypeOf(typeof(int)))));
        Assert.Equal(RunState.End, Eval(Op(OperatorType.TypeCast, Int(2), TypeOf(typeof(RunState)))));
        // A cast to a base type returns the same instance, while ReturnType takes the cast's
        // target type.
        var up = Op(OperatorType.TypeCast, Lit(DataType.Object, cmd.transform), TypeOf(typeof(Component)));
        Assert.Same(cmd.transform, Eval(up));
        Assert.Equal(typeof(Component), up.ReturnType);
    }

    [Fact]
    public void InvalidTrees_AreReportedAndNeverRun()
    {
        InScene(() => NewCommand("Bad"));
        cmd.AddVariable("box", new CommandBox(1));
        cmd.AddVariable("n", DataType.Integer);
        // Each entry breaks one operator rule: no operator; unsupported operand types such as bool
        // plus Vector3 or Vector3 times Vector3; a non-bool operand where a bool is needed; an
        // unknown field; a value of the wrong type for the field; an assignment to the constant
        // Mathf.PI; a cast from string to int; an integer test in a Condition; and Condition
        // branches of different types.
        var bad = new[]
        {
            Op(OperatorType.None, Int(1)),
            Op(OperatorType.Addition, Bool(true), Lit(DataType.Vector3, Vector3.one)),
            Op(OperatorType.Multiply, Lit(DataType.Vector3, Vector3.one), Lit(DataType.Vector3, Vector3.one)),
            Op(OperatorType.LogicalNot, Int(1)),
            Op(OperatorType.LogicalAnd, Int(1), Bool(true)),
            Op(OperatorType.FieldAccess, Var("box"), Str("Missing")),
            Op(OperatorType.FieldAccessAssign, Var("box"), Str("N"), Str("nine")),
            Op(OperatorType.StaticFieldAccessAssign, TypeOf(typeof(Mathf)), Str("PI"), Flt(3)),
            Op(OperatorType.TypeCast, Str("5"), TypeOf(typeof(int))),
            Op(OperatorType.Condition, Int(1), Int(2), Int(3)),
            Op(OperatorType.Condition, Bool(true), Int(2), Str("3")),
        };
        foreach (OperatorNode op in bad)
        {
            Assert.False(Check(op), op.Operator.ToString());
            // An invalid node reports object as its ReturnType instead of a guessed type.
            Assert.Equal(typeof(object), op.ReturnType);
        }
        // One invalid node deep in the tree keeps the whole program from running.
        var root = Block(Do(Set("n", Int(5))), Flow(OperationType.If, Bool(true), Do(bad[1])));
        root.ResetValidCheck();
        root.Validate();
        Assert.False(root.IsValid);
        cmd.Root = root;
        // The invalid node is only inside an If, yet the whole root is refused, so even the valid
        // first statement never sets n to 5.
        cmd.Invoke();
        Assert.Equal(0, cmd.GetInt("n"));
    }

    [Fact]
    public void Clone_OfASwitchGetsItsOwnCaseBodies()
    {
        InScene(() => NewCommand("Clone"));
        cmd.AddVariable("kind", "a");
        cmd.AddVariable("out", DataType.String);
        var sw = Flow(OperationType.Switch, Var("kind"), null);
        sw.SwitchItems["a"] = Block(Do(Set("out", Str("A"))));
        // The clone's case body is a separate list. The statement added to the clone below leaves
        // the original switch's case untouched.
        var copy = (OperationNode)sw.Clone();
        ((StatementListNode)copy.SwitchItems["a"]).Statements.Add(Do(Set("out", Str("copy"))));
        sw.Invoke();
        Assert.Equal("A", cmd.GetString("out"));
        copy.Invoke();
        Assert.Equal("copy", cmd.GetString("out"));
    }

    [Fact]
    public void Invoke_StartsEachRunFreeOfABreakLeftByTheLastRun()
    {
        InScene(() => NewCommand("Rerun"));
        cmd.AddVariable("i", DataType.Integer);
        cmd.AddVariable("kind", "stop");
        var sw = Flow(OperationType.Switch, Var("kind"), null);
        // The Break is in the switch case, not in a loop, so it is left pending after the run
        // ends.
        sw.SwitchItems["stop"] = Ctl(ControlType.Break);
        var root = Block(Do(Set("i", Int(0))),
            Flow(OperationType.WhileLoop, Op(OperatorType.LessThan, Var("i"), Int(3)), Do(Set("i", Op(OperatorType.Addition, Var("i"), Int(1))))), sw);
        root.ResetValidCheck();
        root.Validate();
        cmd.Root = root;
        cmd.Invoke();
        Assert.Equal(3, cmd.GetInt("i"));
        // The second run must start from the tree's own assignment of 0 and reach 3 again. A Break
        // left over from the first run would stop the while loop at once, leaving i at 0.
        cmd.SetVariable("i", 9);
        cmd.Invoke();
        Assert.Equal(3, cmd.GetInt("i"));
    }
}
