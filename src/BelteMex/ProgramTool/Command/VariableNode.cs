/*
 * Represents a program node that reads a named program variable or, in set mode, evaluates a child
 * node and stores its result in that variable. The Name setter checks the name against the program
 * and derives ReturnType from the variable's declared type. IsSet creates a default value node
 * from that type, so the name should be set before set mode is turned on. Invoke returns the value
 * in both modes, which lets an assignment be used as an expression.
 */
using System;
using System.Collections.Generic;

namespace BelteMex.ProgramTool.Command
{
    public class VariableNode : CommandNode
    {
        string name;
        bool isSet;
        CommandNode valueToSet;

        public VariableNode(ICommandProgram program)
            : base(program)
        {

            // The node is constructed at once, so Validate checks a fresh node without an explicit
            // call to Construct.
            this.Construct();
        }

        public string Name
        {
            get { return name; }
            set
            {
                // An unknown name is replaced by an empty string, and ReturnType becomes object.
                // For SystemObject, Object, IList and Enum variables the program supplies the
                // concrete system type; other kinds are mapped through DataNode.MapType.
                if (program.HasVariable(value))
                {
                    name = value;
                    DataType dty = program.GetVariableType(name);
                    if (dty == DataType.SystemObject || dty == DataType.Object
                        || dty == DataType.IList
                        || dty == DataType.Enum
                        )
                    {
                        ReturnType = program.GetVariableSystemType(name);
                    }
                    else
                    {
                        ReturnType = DataNode.MapType(dty);
                    }
                }
                else
                {
                    name = string.Empty;
                    ReturnType = typeof(System.Object);
                }
            }
        }

        public VariableNode Default()
        {
            name = string.Empty;
            ReturnType = typeof(System.Object);
            this.Construct();
            return this;
        }

        public bool IsSet
        {
            get { return isSet; }
            // A fresh default is created only on the change from false to true, so an existing
            // value node is kept if set mode is already on. A SystemObject variable gets an
            // unbound MethodNode default, other types get a DataNode of that type, and an unknown
            // name gets an Empty node. Turning set mode off keeps valueToSet but hides it from
            // Children and Invoke.
            set
            {//true時にDefault値を入れる
                if (value && !isSet)
                {
                    if (program.HasVariable(this.name))
                    {
                        DataType dty = program.GetVariableType(this.name);

                        if (dty == DataType.SystemObject)
                        {
                            valueToSet = new MethodNode(program).Default();
                        }
                        else
                        {
                            valueToSet = new DataNode(program).Default(dty);
                        }
                    }
                    else
                    {
                        valueToSet = new DataNode(program).Default(DataType.Empty);
                    }
                }
                isSet = value;
            }
        }

        public CommandNode ValueToSet
        {
            get { return valueToSet; }
            // Allowed only in set mode and never with null. A new value resets validation so that
            // the type check runs again.
            set
            {
                if (isSet)
                {
                    if (value == null)
                    {
                        throw new NullReferenceException("VariableNode.ValueToSet");
                    }
                    valueToSet = value;
                    validChecked = false;
                    valid = false;
                }
                else
                {
                    throw new InvalidOperationException("VariableNode.ValueToSet");
                }
            }
        }

        #region Interface
        public override System.Collections.Generic.IEnumerable<BaseNode> Children
        {
            get
            {
                if (this.isSet)
                {
                    yield return this.valueToSet;
                }
            }
        }

        public override RefType NodeType
        {
            get { return RefType.Variable; }
        }

        public override void Construct()
        {
            constructed = true;
        }

        public override object Invoke()
        {
            // An empty name yields null without touching the program.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (isSet)
            {
                object val = valueToSet.Invoke();
                program.SetVariable(name, val);
                return val;
            }
            else
            {
                return program.GetVariable(name);
            }
        }

        public override void Validate()
        {
            base.Validate();
            // The node is valid only when the name is known to the program and, in set mode, the
            // value node's ReturnType fits the variable's ReturnType.
            if (constructed && !validChecked)
            {
                valid = true;

                if (!program.HasVariable(name))
                {
                    valid = false;
                }
                if (isSet && !ReturnType.IsAssignableFrom(valueToSet.ReturnType))
                {
                    valid = false;
                }
                validChecked = true;
            }
        }

        public override CommandNode Clone()
        {
            VariableNode res = new VariableNode(program);
            res.constructed = true;
            res.validChecked = false;
            res.ReturnType = ReturnType;
            res.name = name;
            res.isSet = isSet;
            // The value node is deep-cloned only in set mode.
            if (isSet)
            {
                res.valueToSet = valueToSet.Clone();
            }
            return res;
        }
        #endregion
    }
}
