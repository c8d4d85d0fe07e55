/*
 * Runs and edits a tree of script nodes: statement nodes that run in order, loop or branch, and
 * data nodes that return typed constants or build collections. Nodes pass control signals through
 * flags on the shared program object. A control node raises break, leave or continue, statement lists stop
 * as soon as any flag is up, and loops clear continue after each pass and break when they end, so
 * only leave reaches further out. Every node is set up the same way: Default builds its children,
 * Construct marks it built, Validate works out validity once and caches it, and Clone returns an
 * unchecked copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelteMex.ProgramTool.Command
{
    /// <summary>
    /// Runs a sequence of child statements in order and passes any break, leave or continue signal
    /// up to its caller unchanged.
    /// </summary>
    public class StatementListNode : StatementNode
    {
        public List<StatementNode> Statements = new List<StatementNode>();

        public StatementListNode(ICommandProgram program) : base(program)
        {
            Construct();
        }

        public override IEnumerable<BaseNode> Children
        {
            get
            {
                // Yields the statements in execution order; an empty list yields nothing.
                for (int i=0;i<Statements.Count;i++)
                {
                    yield return Statements[i];
                }
            }
        }

        /// <summary>
        /// Stops after the first statement that raises a break, leave or continue flag, so the rest
        /// of the list is skipped. The flag is left set so that the enclosing loop or caller can
        /// handle it. For example, in a loop body [A, Break, B], A runs, the control node raises
        /// break, and B never runs. An empty list does nothing.
        /// </summary>
        public override void Invoke()
        {
            for (int i=0;i<Statements.Count;i++)
            {
                Statements[i].Invoke();
                if (program.LeavingOrBreakingOrContinuing)
                {
                    break;
                }
            }
        }

        public override void Construct()
        {
            constructed = true;
        }

        public override StatementType NodeType
        {
            get { return StatementType.StatementList; }
        }

        /// <summary>
        /// The result is computed only while validChecked is false, so later calls keep the cached
        /// result until a clone or a reset clears the flag. The list itself is always valid once
        /// constructed; its children are not checked here.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            if (constructed)
            {
                if (!validChecked)
                {
                    valid = true;
                    validChecked = true;
                }
            }
        }

        /// <summary>
        /// Deep copy: each child statement is cloned in turn, so the copy shares no statement
        /// objects with the source. validChecked is cleared so the copy is checked again on its
        /// next Validate.
        /// </summary>
        public override StatementNode Clone()
        {
            StatementListNode listNode = new StatementListNode(program);
            listNode.constructed = true;
            listNode.validChecked = false;
            for (int i=0;i<Statements.Count;i++)
            {
                listNode.Statements.Add(Statements[i].Clone());
            }
            return listNode;
        }
    }

    /// <summary>
    /// Wraps a single value node so that it can stand as a statement; whatever that node returns is
    /// discarded.
    /// </summary>
    public class ActionNode : StatementNode
    {
        public CommandNode Action;

        public ActionNode(ICommandProgram program) : base(program)
        {
            Construct();
        }

        /// <summary>
        /// Replaces any existing action with a new default MethodNode and returns this node so that
        /// calls can be chained.
        /// </summary>
        public ActionNode Default()
        {
            Action = new MethodNode(program).Default();
            Construct();
            return this;
        }

        public override IEnumerable<BaseNode> Children
        {
            get
            {
                yield return Action;
            }
        }

        /// <summary>
        /// Action must be set, either by Default or by assignment, before this runs; its return
        /// value is dropped.
        /// </summary>
        public override void Invoke()
        {
            Action.Invoke();
        }

        public override void Construct()
        {
            constructed = true;
        }

        public override StatementType NodeType
        {
            get { return StatementType.Action; }
        }

        public override void Validate()
        {
            base.Validate();
            if (constructed)
            {
                if (!validChecked)
                {
                    valid = true;
                    validChecked = true;
                }
            }
        }

        /// <summary>
        /// Deep copy of the wrapped action, which must be non-null because Clone is called on it
        /// without a check.
        /// </summary>
        public override StatementNode Clone()
        {
            return new ActionNode(program)
            {
                constructed = true, validChecked = false, Action = Action.Clone()
            };
        }
    }

    /// <summary>
    /// Statement that raises a flow signal on the program instead of doing any work itself.
    /// </summary>
    public class ControlNode : StatementNode
    {
        public ControlType Type;

        public ControlNode(ICommandProgram program) : base(program)
        {
            Construct();
        }

        public override IEnumerable<BaseNode> Children
        {
            get { yield break; }
        }

        public override StatementType NodeType
        {
            get { return StatementType.Control; }
        }

        public override void Construct()
        {
            constructed = true;
        }

        /// <summary>
        /// Break, Leave and Continue only set flags on the program. The statement list and the loop
        /// operations read those flags and stop.
        /// </summary>
        public override void Invoke()
        {
            switch (Type)
            {
                case ControlType.Break:
                    program.Break();
                    break;
                case ControlType.Leave:
                    program.Leave();
                    break;
                case ControlType.Continue:
                    program.Continue();
                    break;
            }
        }

        /// <summary>
        /// A control node has no operands, so it is always valid, and base validation is not run.
        /// </summary>
        public override void Validate()
        {
            valid = true;
            validChecked = true;
        }

        public override StatementNode Clone()
        {
            return new ControlNode(program)
            {
                constructed = true, validChecked = false, Type = Type
            };
        }
    }

    /// <summary>
    /// One node that acts as if, if-else, while, do-while, switch or for-each, depending on the
    /// operation value. The same fields take different roles: Condition is a boolean for if and
    /// loops, a string key for switch and a sequence for for-each. Actions is the body (or the
    /// then-branch), and ElseActions is used only by if-else.
    /// </summary>
    public class OperationNode : StatementNode
    {
        private OperationType operation;
        public CommandNode Condition;
        public StatementNode Actions;
        public StatementNode ElseActions;

        /// <summary>
        /// Name of the local variable that holds the current item during a for-each pass.
        /// </summary>
        public string ForeachItemName;

        /// <summary>
        /// Maps a case key to its body for switch. The key "default" is the fallback when no other
        /// key matches.
        /// </summary>
        public Dictionary<string, StatementNode> SwitchItems = new Dictionary<string, StatementNode>();

        public OperationNode(ICommandProgram program) : base(program)
        {
        }

        /// <summary>
        /// Sets the operation and builds the children it needs. Moving between if, while, do-while
        /// and if-else keeps the existing condition and body, because they share a boolean
        /// condition. A for-each or switch condition returns a sequence or a string, so it is
        /// replaced whenever the previous operation was one of those. Example: If to WhileLoop
        /// keeps both children; ForEach to If replaces both with a false boolean literal and a
        /// default action.
        /// </summary>
        public OperationNode Default(OperationType operation)
        {
            OperationType oldo = this.operation;
            this.operation = operation;
            switch (operation)
            {
                case OperationType.If:
                case OperationType.WhileLoop:
                case OperationType.DoWhile:
                    if (Condition == null || oldo == OperationType.ForEach || oldo == OperationType.Switch)
                    {
                        Condition = new DataNode(program).Default(DataType.Boolean);
                    }
                    if (Actions == null || oldo == OperationType.ForEach || oldo == OperationType.Switch)
                    {
                        Actions = new ActionNode(program).Default();
                    }
                    break;
                // For-each always gets a new method condition and body, which drops any earlier
                // boolean condition.
                case OperationType.ForEach:
                    Condition = new MethodNode(program).Default();
                    Actions = new ActionNode(program).Default();
                    break;
                case OperationType.IfElse:
                    if (Condition == null || oldo == OperationType.ForEach || oldo == OperationType.Switch)
                    {
                        Condition = new DataNode(program).Default(DataType.Boolean);
                    }
                    if (Actions == null || oldo == OperationType.ForEach || oldo == OperationType.Switch)
                    {
                        Actions = new ActionNode(program).Default();
                    }
                    // The else branch is always rebuilt, even when switching from another if-else.
                    ElseActions = new ActionNode(program).Default();
                    break;
                // Switch clears all case bodies and replaces the condition; Actions is left as it
                // was.
                case OperationType.Switch:
                    Condition = new MethodNode(program).Default();
                    SwitchItems.Clear();
                    break;
                // An operation value without a case returns without calling Construct.
                default:
                    return this;
            }
            Construct();
            return this;
        }

        /// <summary>
        /// The setter changes only the operation and the constructed flag. It does not rebuild
        /// Condition or Actions, so callers that need matching children should use Default instead.
        /// </summary>
        public OperationType Operation
        {
            get { return operation; }
            set
            {
                if (operation != value || !constructed)
                {
                    operation = value;
                    Construct();
                }
            }
        }

        public override void Invoke()
        {
            switch (Operation)
            {
                case OperationType.If:
                    // The condition result is unboxed to bool, so a condition that returns
                    // anything other than a bool throws InvalidCastException; Validate is meant to
                    // catch this beforehand.
                    if ((bool) Condition.Invoke())
                    {
                        Actions.Invoke();
                    }
                    break;
                case OperationType.IfElse:
                    if ((bool) Condition.Invoke())
                    {
                        Actions.Invoke();
                    }
                    else
                    {
                        ElseActions.Invoke();
                    }
                    break;
                case OperationType.WhileLoop:
                    // The condition is evaluated before the flag test, so it runs once more after
                    // a break or leave from the body and only then ends the loop. Continue is
                    // cleared after each pass so that the next pass starts normally.
                    while ((bool) Condition.Invoke() && !program.LeavingOrBreaking)
                    {
                        Actions.Invoke();
                        if (program.IsContinuing)
                        {
                            program.ResumeContinue();
                        }
                    }
                    // Break is consumed here, so it ends only this loop. Leave is not cleared and
                    // keeps ending the enclosing lists and loops.
                    if (program.IsBreaking)
                    {
                        program.ResumeBreak();
                    }
                    break;
                case OperationType.DoWhile:
                    // The body always runs at least once, even when the condition is false from
                    // the start.
                    do
                    {
                        Actions.Invoke();
                        if (program.IsContinuing)
                        {
                            program.ResumeContinue();
                        }
                    } while ((bool) Condition.Invoke() && !program.LeavingOrBreaking);
                    if (program.IsBreaking)
                    {
                        program.ResumeBreak();
                    }
                    break;
                case OperationType.Switch:
                    // Looks up the exact key using the dictionary's default string comparer, so
                    // matching is case-sensitive. If there is no match, the "default" body runs,
                    // and if that is also missing nothing runs. A null condition result makes
                    // TryGetValue throw ArgumentNullException. Break is not cleared here, so a
                    // break inside a case reaches the enclosing loop.
                    StatementNode s;
                    if (SwitchItems.TryGetValue((string) Condition.Invoke(), out s))
                    {
                        s.Invoke();
                    }
                    else if (SwitchItems.TryGetValue("default", out s))
                    {
                        s.Invoke();
                    }
                    break;
                case OperationType.ForEach:
                    // The sequence is enumerated directly, so a string condition iterates its
                    // characters one by one.
                    var items = (System.Collections.IEnumerable) Condition.Invoke();
                    foreach (var item in items)
                    {
                        // Each item is pushed as a local before the body runs and popped right
                        // after it, so the local is removed even when the body breaks or leaves.
                        // The break test comes after the pop so that the stack stays balanced.
                        program.PushLocal(ForeachItemName, item);
                        Actions.Invoke();
                        program.PopLocal(ForeachItemName);
                        if (program.IsContinuing)
                        {
                            program.ResumeContinue();
                        }
                        if (program.LeavingOrBreaking)
                        {
                            break;
                        }
                    }
                    if (program.IsBreaking)
                    {
                        program.ResumeBreak();
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks only the return type of Condition against the active operation; the bodies are
        /// not checked here. If, if-else and both loops need exactly bool, and switch needs exactly
        /// string. For-each accepts any type that implements IEnumerable, for example a string or
        /// an int[].
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            if (constructed)
            {
                if (!validChecked)
                {
                    bool noerror = true;
                    switch (Operation)
                    {
                        case OperationType.If:
                        case OperationType.IfElse:
                        case OperationType.WhileLoop:
                        case OperationType.DoWhile:
                            if (Condition.ReturnType != typeof(bool))
                            {
                                noerror = false;
                            }
                            break;
                        case OperationType.Switch:
                            if (Condition.ReturnType != typeof(string))
                            {
                                noerror = false;
                            }
                            break;
                        case OperationType.ForEach:
                            if (!typeof(System.Collections.IEnumerable).IsAssignableFrom(Condition.ReturnType))
                            {
                                noerror = false;
                            }
                            break;
                    }
                    if (noerror)
                    {
                        valid = true;
                    }
                    else
                    {
                        valid = false;
                    }
                    validChecked = true;
                }
            }
        }

        /// <summary>
        /// The children depend on the operation. For switch, the case bodies come after the
        /// condition in dictionary enumeration order. An operation without a case yields nothing.
        /// </summary>
        public override IEnumerable<BaseNode> Children
        {
            get
            {
                switch (Operation)
                {
                    case OperationType.If:
                    case OperationType.WhileLoop:
                    case OperationType.DoWhile:
                    case OperationType.ForEach:
                        yield return Condition;
                        yield return Actions;
                        break;
                    case OperationType.IfElse:
                        yield return Condition;
                        yield return Actions;
                        yield return ElseActions;
                        break;
                    case OperationType.Switch:
                        yield return Condition;
                        foreach (var item in SwitchItems.Values)
                        {
                            yield return item;
                        }
                        break;
                }
            }
        }

        public override void Construct()
        {
            constructed = true;
        }

        public override StatementType NodeType
        {
            get { return StatementType.Operation; }
        }

        /// <summary>
        /// Condition is cloned without a null check, so Default or an assignment must have set it
        /// first. The body is deep-cloned. The else branch and the item name are carried over only
        /// for the operation that uses them. Switch case bodies are deep-cloned too, so the copy
        /// shares no case statements with the source.
        /// </summary>
        public override StatementNode Clone()
        {
            OperationNode o = new OperationNode(program);
            o.constructed = true;
            o.validChecked = false;
            o.operation = this.operation;
            o.Condition = Condition.Clone();
            if (Actions != null)
            {
                o.Actions = Actions.Clone();
            }
            if (ElseActions != null)
            {
                if (operation == OperationType.IfElse)
                {
                    o.ElseActions = ElseActions.Clone();
                }
            }
            if (operation == OperationType.Switch)
            {
                foreach (var item in SwitchItems)
                {
                    o.SwitchItems.Add(item.Key, item.Value.Clone());
                }
            }
            if (operation == OperationType.ForEach)
            {
                o.ForeachItemName = this.ForeachItemName;
            }
            return o;
        }
    }

    /// <summary>
    /// Literal value node. It holds one typed constant, or a list of element nodes that Invoke
    /// turns into a new collection on every call. ReturnType follows the stored value and is what
    /// the enclosing nodes check when they validate.
    /// </summary>
    public class DataNode : CommandNode
    {
        private DataType dataType;
        private object _value;

        /// <summary>
        /// Element nodes, used only when dataType is IList.
        /// </summary>
        private List<CommandNode> list;
        /// <summary>
        /// Collection shape used by Invoke. It is set only in Validate, from ReturnType, so a list
        /// node must be validated before it is invoked.
        /// </summary>
        private ListType listType;
        public DataNode(ICommandProgram program) : base(program)
        {
        }

        /// <summary>
        /// Enum.ToObject gives a value of the given enum type with numeric value 0, even when no
        /// member is declared as 0. The Value setter then sets ReturnType to that enum type.
        /// </summary>
        public DataNode DefaultEnum(Type enumType)
        {
            dataType = DataType.Enum;
            Value = Enum.ToObject(enumType, 0);
            return this;
        }

        /// <summary>
        /// Starts an empty element list whose runtime collection type is listType, for example
        /// List&lt;int&gt; or string[]. The collection shape is worked out later by Validate.
        /// </summary>
        public DataNode DefaultList(Type listType)
        {
            dataType = DataType.IList;
            ReturnType = listType;
            list = new List<CommandNode>();
            Construct();
            return this;
        }

        /// <summary>
        /// A null type falls back to typeof(object).
        /// </summary>
        public DataNode DefaultType(Type type)
        {
            dataType = DataType.Type;
            if (type == null)
            {
                type = typeof(object);
            }
            Value = type;
            return this;
        }

        /// <summary>
        /// Writes the value directly, so no cast or conversion happens, and ReturnType becomes the
        /// object's runtime type. For example, passing a DateTime gives ReturnType DateTime, and
        /// passing null gives object.
        /// </summary>
        public DataNode DefaultSystemObject(object obj)
        {
            dataType = DataType.SystemObject;
            _value = obj;
            if (obj != null)
                ReturnType = obj.GetType();
            else
                ReturnType = typeof(object);
            Construct();
            return this;
        }

        /// <summary>
        /// Sets up a typed holder with no value yet. Validate reports it as invalid until a value
        /// of exactly objType is stored.
        /// </summary>
        public DataNode DefaultSystemObject(Type objType)
        {
            dataType = DataType.SystemObject;
            _value = null;
            ReturnType = objType;
            Construct();
            return this;
        }

        /// <summary>
        /// Resets the node to the zero value of the given type: 0, an empty string, false, zero
        /// vectors and rects, or opaque white for Color. Object and Empty start as null. A list
        /// starts empty with ReturnType object[]. Most branches go through the Value setter, which
        /// also sets ReturnType.
        /// </summary>
        public DataNode Default(DataType type)
        {
            dataType = type;
            switch (DataType)
            {
                case DataType.Empty:
                    Value = null;
                    break;
                case DataType.Integer:
                    Value = 0;
                    break;
                case DataType.String:
                    Value = string.Empty;
                    break;
                case DataType.Boolean:
                    Value = false;
                    break;
                case DataType.Float:
                    Value = (float) 0;
                    break;
                case DataType.Vector2:
                    Value = new Vector2(0, 0);
                    break;
                case DataType.Vector3:
                    Value = new Vector3(0, 0, 0);
                    break;
                case DataType.Color:
                    Value = new Color(1, 1, 1, 1);
                    break;
                case DataType.Vector4:
                    Value = new Vector4(0, 0, 0, 0);
                    break;
                case DataType.Double:
                    Value = (double) 0;
                    break;
                case DataType.Object:
                    Value = null;
                    break;
                case DataType.Enum:
                    Value = Enum.ToObject(typeof(UnknownEnum), 0);
                    break;
                case DataType.Type:
                    Value = typeof(object);
                    break;
                case DataType.TypeObject:
                    Value = new TypeObject(typeof(object));
                    break;
                case DataType.Rect:
                    Value = new Rect(0,0,0,0);
                    break;
                case DataType.IList:
                    list = new List<CommandNode>();
                    ReturnType = typeof(object[]);
                    break;
            }
            Construct();
            return this;
        }

        /// <summary>
        /// Setting a different type calls Default, which throws away the current value and replaces
        /// it with that type's zero value.
        /// </summary>
        public DataType DataType
        {
            get { return dataType; }
            set
            {
                if (dataType != value || !constructed)
                {
                    Default(value);
                }
            }
        }

        /// <summary>
        /// Stores the value as it is: no cast, no ReturnType update and no Construct.
        /// </summary>
        public void SetValueWithoutCheck(object val)
        {
            _value = val;
        }

        /// <summary>
        /// Unlike the Value setter, numeric, string and boolean types go through Convert, so the
        /// input does not have to match the type already boxed. For example, a boxed long 5 or the
        /// string "5" becomes int 5, and a double 2.5 becomes 2 because Convert rounds halves to
        /// the nearest even number. Input that cannot be converted throws, such as FormatException
        /// for "abc". ReturnType is not changed.
        /// </summary>
        public void SetValueAndCastType(object value)
        {
            switch (dataType)
            {
                case DataType.Empty:
                    _value = null;
                    break;
                case DataType.Integer:
                    _value = Convert.ToInt32(value);
                    break;
                case DataType.String:
                    _value = Convert.ToString(value);
                    break;
                case DataType.Boolean:
                    _value = Convert.ToBoolean(value);
                    break;
                case DataType.Float:
                    _value = Convert.ToSingle(value);
                    break;
                case DataType.Vector2:
                    _value = (Vector2) value;
                    break;
                case DataType.Vector3:
                    _value = (Vector3) value;
                    break;
                case DataType.Color:
                    _value = (Color) value;
                    break;
                case DataType.Vector4:
                    _value = (Vector4) value;
                    break;
                case DataType.Double:
                    _value = Convert.ToDouble(value);
                    break;
                case DataType.Object:
                    // Unity's overloaded equality makes a destroyed object compare equal to null,
                    // so it is stored as a real null.
                    if ((value as UnityEngine.Object) == null)
                    {
                        _value = null;
                    }
                    else
                    {
                        _value = (UnityEngine.Object) value;
                    }
                    break;
                case DataType.Enum:
                    _value = (Enum) value;
                    break;
                case DataType.Type:
                    _value = (Type) value;
                    break;
                case DataType.TypeObject:
                    _value = (TypeObject) value;
                    break;
                case DataType.Rect:
                    _value = (Rect) value;
                    break;
                case DataType.SystemObject:
                    // Converts to the type already stored in ReturnType, which works only for
                    // IConvertible values.
                    _value = Convert.ChangeType(value, ReturnType);
                    break;
                case DataType.IList:
                    throw new InvalidOperationException("DataType.IList");
            }
        }

        /// <summary>
        /// Changes the type without resetting the value, then sends val through the Value setter,
        /// which casts it to the new type.
        /// </summary>
        public void SetValueUnsafe(DataType dataType, object val)
        {
            this.dataType = dataType;
            Value = val;
        }

        /// <summary>
        /// For Object, the value is cast directly without the destroyed-object check, and
        /// ReturnType is taken from the runtime type. All other types go through the Value setter.
        /// </summary>
        internal void SetValueOnDeserialize(object value)
        {
            if (dataType == DataType.Object)
            {
                _value = (UnityEngine.Object) value;
                if (_value  == null)
                {
                    ReturnType = typeof(UnityEngine.Object);
                }
                else
                {
                    ReturnType = _value.GetType();
                }
            }
            else
            {
                Value = value;
            }
        }

        /// <summary>
        /// Object comparison here is by reference, so a newly boxed value of a value type always
        /// counts as a change. Each branch unboxes or casts to the exact type, so for example a
        /// boxed long given to an Integer node throws InvalidCastException. Use SetValueAndCastType
        /// when conversion is needed. SystemObject has no case, and its value is written through
        /// DefaultSystemObject or SetValueWithoutCheck instead.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                if (value != _value || !constructed)
                {
                    switch (dataType)
                    {
                        case DataType.Empty:
                            _value = null;
                            ReturnType = typeof(object);
                            break;
                        case DataType.Integer:
                            _value = (int) value;
                            ReturnType = typeof(int);
                            break;
                        case DataType.String:
                            _value = (value as string);
                            ReturnType = typeof(string);
                            break;
                        case DataType.Boolean:
                            _value = (bool) value;
                            ReturnType = typeof(bool);
                            break;
                        case DataType.Float:
                            _value = (float) value;
                            ReturnType = typeof(float);
                            break;
                        case DataType.Vector2:
                            _value = (Vector2) value;
                            ReturnType = typeof(Vector2);
                            break;
                        case DataType.Vector3:
                            _value = (Vector3) value;
                            ReturnType = typeof(Vector3);
                            break;
                        case DataType.Color:
                            _value = (Color) value;
                            ReturnType = typeof(Color);
                            break;
                        case DataType.Vector4:
                            _value = (Vector4) value;
                            ReturnType = typeof(Vector4);
                            break;
                        case DataType.Double:
                            _value = (double) value;
                            ReturnType = typeof(double);
                            break;
                        case DataType.Object:
                            if ((value as UnityEngine.Object) == null)
                            {
                                _value = null;
                            }
                            else
                            {
                                _value = (UnityEngine.Object) value;
                            }
                            // ReturnType follows the runtime type of the object, for example
                            // Transform, and falls back to UnityEngine.Object when the value is
                            // null or destroyed.
                            if (_value == null)
                            {
                                ReturnType = typeof(UnityEngine.Object);
                            }
                            else
                            {
                                ReturnType = _value.GetType();
                            }
                            break;
                        case DataType.Enum:
                            _value = (Enum) value;
                            ReturnType = _value.GetType();
                            break;
                        case DataType.Type:
                            _value = (Type) value;
                            ReturnType = DataValue.MonoType;
                            break;
                        case DataType.TypeObject:
                            _value = (TypeObject) value;
                            ReturnType = DataValue.MonoType;
                            break;
                        case DataType.Rect:
                            _value = (Rect) value;
                            ReturnType = typeof(Rect);
                            break;
                        // A list holds element nodes instead of a single value, so it cannot be
                        // given a value this way.
                        case DataType.IList:
                            throw new InvalidOperationException("DataType.IList");
                    }
                    Construct();
                }
            }
        }

        public List<CommandNode> List
        {
            get { return list; }
        }

        /// <summary>
        /// Non-list nodes report zero elements.
        /// </summary>
        public int GetArrayCount()
        {
            if (dataType == DataType.IList)
            {
                return list.Count;
            }
            return 0;
        }

        /// <summary>
        /// Evaluates the element node each time it is called. An index outside the range, or a
        /// non-list node, returns null, which looks the same as an element that evaluates to null.
        /// </summary>
        public object GetIndexOfArray(int index)
        {
            if (dataType == DataType.IList)
            {
                if (index >= 0 && index < list.Count)
                {
                    return list[index].Invoke();
                }
            }
            return null;
        }

        /// <summary>
        /// The value goes through the element's own Value setter and its casts. Indexes outside the
        /// range, non-list nodes and elements that are not data nodes are ignored without an error.
        /// </summary>
        public void SetIndexOfArray(int index, object value)
        {
            if (dataType == DataType.IList)
            {
                if (index >= 0 && index < list.Count)
                {
                    var d = list[index] as DataNode;
                    if (d != null)
                    {
                        d.Value = value;
                    }
                }
            }
        }

        /// <summary>
        /// List nodes build a new collection from the current element results on every call. Array
        /// uses the element type of ReturnType, so int[] with three elements gives a new int[3].
        /// List calls the parameterless constructor of ReturnType. IEnumerable&lt;T&gt; becomes a
        /// T[]. Plain IEnumerable becomes object[]. An Unknown shape, which is the state before
        /// Validate runs, returns null.
        /// </summary>
        public override object Invoke()
        {
            if (dataType == DataType.IList)
            {
                System.Collections.IList instance;
                switch (listType)
                {
                    case ListType.Array:
                        instance = Array.CreateInstance(ReturnType.GetElementType(), list.Count);
                        for (int i = 0; i < list.Count; i++)
                        {
                            instance[i] = list[i].Invoke();
                        }
                        break;
                    case ListType.List:
                        instance = ReturnType.GetConstructor(new Type[0]).Invoke(null) as System.Collections.IList;
                        for (int i = 0; i < list.Count; i++)
                        {
                            instance.Add(list[i].Invoke());
                        }
                        break;
                    case ListType.IEnumerable_T:
                        instance = Array.CreateInstance(ReturnType.GetGenericArguments()[0], list.Count);
                        for (int i = 0; i < list.Count; i++)
                        {
                            instance[i] = list[i].Invoke();
                        }
                        break;
                    case ListType.IEnumerable:
                        instance = new object[list.Count];
                        for (int i = 0; i < list.Count; i++)
                        {
                            instance[i] = list[i].Invoke();
                        }
                        break;
                    default:
                        instance = null;
                        break;
                }
                return instance;
            }
            // A TypeObject node returns the Type it wraps, not the wrapper.
            if (dataType == DataType.TypeObject)
            {
                return ((TypeObject) _value).Type;
            }
            return _value;
        }

        /// <summary>
        /// Entry i is the base type required of a value whose DataType has integer value i. The
        /// order must match the declaration order of DataType, or MapType and Validate will check
        /// against the wrong type.
        /// </summary>
        private static Type[] mapType = new Type[]
        {
            typeof(object), //Empty,
            typeof(int), //Integer,
            typeof(string), //String,
            typeof(bool), //Boolean,
            typeof(float), //Float,
            typeof(Vector2), //Vector2,
            typeof(Vector3), //Vector3,
            typeof(UnityEngine.Object), //Object,
            typeof(Color), //Color,
            typeof(Vector4), //Vector4,
            typeof(double), //Double,
            DataValue.MonoType, //Type,
            typeof(System.Enum), //Enum,
            typeof(System.Collections.IEnumerable), //IList,
            typeof(Rect), //Rect
            typeof(TypeObject), //TypeObject,
            typeof(object) //SystemObject,
        };

        /// <summary>
        /// The enum value is used as an array index with no range check, so a value past the end of
        /// the table throws IndexOutOfRangeException.
        /// </summary>
        public static Type MapType(DataType datatype)
        {
            return mapType[(int) datatype];
        }

        /// <summary>
        /// Sorts a collection type into one of the shapes Invoke can build. Only one-dimensional
        /// arrays count, so int[,] gives Unknown. Generic types must be exactly List&lt;T&gt; or
        /// IEnumerable&lt;T&gt;, so IList&lt;T&gt; or HashSet&lt;T&gt; give Unknown. A non-generic
        /// type must be exactly IEnumerable, so ArrayList gives Unknown.
        /// </summary>
        public static ListType GetListType(Type type)
        {
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                return ListType.Array;
            }
            if (type.IsGenericType)
            {
                var genericDef = type.GetGenericTypeDefinition();
                if (genericDef == typeof(List<>))
                {
                    return ListType.List;
                }
                else if (genericDef == typeof(IEnumerable<>))
                {
                    return ListType.IEnumerable_T;
                }
                return ListType.Unknown;
            }
            if (typeof(System.Collections.IEnumerable) == type)
            {
                return ListType.IEnumerable;
            }
            return ListType.Unknown;
        }

        /// <summary>
        /// Starts from invalid and sets valid only on a positive match. validChecked is set even
        /// when the node is not constructed, which blocks later checks until it is cleared. Base
        /// validation runs only for lists, whose element nodes are children.
        /// </summary>
        public override void Validate()
        {
            if (dataType == DataType.IList)
            {
                base.Validate();
            }
            if (constructed)
            {
                if (!validChecked)
                {
                    valid = false;
                    // An Empty node is always invalid.
                    if (DataType == DataType.Empty)
                    {
                        valid = false;
                    }
                    else if (DataType == DataType.Object)
                    {
                        // A destroyed object is cleared to a real null here, as the setter does.
                        // The stored type must then equal ReturnType exactly. For example, a
                        // Transform stored as Transform is valid, but once it is destroyed the
                        // value becomes null while ReturnType is still Transform, so the node is
                        // invalid.
                        if ((_value as UnityEngine.Object) == null)
                        {
                            _value = null;
                        }
                        var u = _value as UnityEngine.Object;
                        if (u != null)
                        {
                            if (u.GetType() == ReturnType)
                            {
                                valid = true;
                            }
                        }
                        else if (typeof(UnityEngine.Object) == ReturnType)
                        {
                            valid = true;
                        }
                    }
                    else if (DataType == DataType.IList)
                    {
                        // This is where the collection shape that Invoke relies on gets set.
                        listType = GetListType(ReturnType);
                        if (listType != ListType.Unknown)
                        {
                            valid = true;
                        }
                    }
                    else if (DataType == DataType.TypeObject)
                    {
                        if (_value is TypeObject)
                        {
                            if (((TypeObject) _value).Type != null)
                            {
                                valid = true;
                            }
                        }
                    }
                    else if (_value != null && _value.GetType() == ReturnType &&
                             mapType[(int) DataType].IsAssignableFrom(ReturnType))
                    {
                        valid = true;
                    }
                }
            }
            validChecked = true;
        }

        /// <summary>
        /// Returns null unless the node is a data node of type Type.
        /// </summary>
        public static Type AsType(CommandNode node)
        {
            var d = node as DataNode;
            if (d == null)
            {
                return null;
            }
            if (d.dataType != DataType.Type)
            {
                return null;
            }
            return d.Value as Type;
        }

        /// <summary>
        /// Returns null unless the node is a data node of type String.
        /// </summary>
        public static string AsString(CommandNode node)
        {
            var d = node as DataNode;
            if (d == null)
            {
                return null;
            }
            if (d.dataType != DataType.String)
            {
                return null;
            }
            return d.Value as string;
        }

        /// <summary>
        /// Returns true only for an Object data node whose value is null or a destroyed Unity
        /// object. Any other node returns false.
        /// </summary>
        public static bool IsNullObject(CommandNode node)
        {
            var d = node as DataNode;
            if (d == null)
            {
                return false;
            }
            if (d.dataType != DataType.Object)
            {
                return false;
            }
            var o = d._value as UnityEngine.Object;
            return o == null;
        }

        /// <summary>
        /// Only list nodes have children, their element nodes; every other data type yields
        /// nothing.
        /// </summary>
        public override IEnumerable<BaseNode> Children
        {
            get
            {
                if (DataType == DataType.IList)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        yield return list[i];
                    }
                }
                else
                {
                    yield break;
                }
            }
        }

        public override void Construct()
        {
            constructed = true;
        }

        public override RefType NodeType
        {
            get { return RefType.Data; }
        }

        /// <summary>
        /// The stored value is copied as a reference, so Unity objects, Types and TypeObjects are
        /// shared with the source. List elements are cloned deeply. listType is not copied, and
        /// validChecked is cleared, so the copy must be validated again before a list copy is
        /// invoked.
        /// </summary>
        public override CommandNode Clone()
        {
            DataNode dn = new DataNode(program);
            dn.constructed = true;
            dn.validChecked = false;
            dn.ReturnType = ReturnType;
            dn.dataType = dataType;
            dn._value = _value;
            if (list != null && dataType == DataType.IList)
            {
                dn.list = new List<CommandNode>();
                for (int i = 0; i < list.Count; i++)
                {
                    dn.list.Add(list[i].Clone());
                }
            }
            return dn;
        }

        /// <summary>
        /// Collection shapes that Invoke can build. The value is worked out from ReturnType by
        /// GetListType.
        /// </summary>
        public enum ListType
        {
            Unknown,
            Array,
            List,
            IEnumerable_T,
            IEnumerable,
        }
    }
}
