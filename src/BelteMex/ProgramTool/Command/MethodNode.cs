/*
 * Represents a program node that calls a method by reflection on a target given by the Object
 * child node, which either resolves to a Type for a static call or yields an instance. Bind picks
 * the method by its signature text, MakeGeneric closes a generic method definition, and InitValue
 * rebuilds one default parameter node per method parameter. Validate checks the target and the
 * arguments, records which arguments are passed by reference, and allocates the argument buffer.
 * Invoke then evaluates the target and the arguments and, for ref and out parameters, writes the
 * results back into program variables.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BelteMex.ProgramTool.Command
{
    public class MethodNode : CommandNode
    {
        /// <summary>
        /// Bound method. When it is null, Invoke returns null.
        /// </summary>
        MethodInfo method;
        bool missing;
        string missingFullname;

        /// <summary>
        /// Target node. When DataNode.AsType yields a Type the call is static on that type;
        /// otherwise the node's evaluated value is the instance.
        /// </summary>
        public CommandNode Object;
        /// <summary>
        /// Per-argument flags filled by Validate. They stay null when no parameter is passed by
        /// reference, which selects the plain path in Invoke.
        /// </summary>
        bool[] byrefList;
        bool[] isoutList;
        /// <summary>
        /// Argument buffer reused across calls and allocated in Validate.
        /// </summary>
        object[] paramList;
        public List<System.Type> GenericTypes = new List<Type>();
        public List<CommandNode> Parameters = new List<CommandNode>();

        public MethodNode(ICommandProgram program) : base(program)
        {

        }

        public MethodInfo Method
        {
            get { return method; }
            // No check against the target is made here; ownership is tested in Validate.
            set
            {
                if (method != value || !constructed)
                {
                    this.method = value;
                    Construct();
                }
            }
        }

        /// <summary>
        /// Sets up an unbound node whose target is a default object data node, so Bind and Validate
        /// have an Object to read.
        /// </summary>
        public MethodNode Default()
        {
            Object = new DataNode(program).Default(DataType.Object);
            this.method = null;
            this.ReturnType = typeof(System.Object);
            Construct();
            return this;
        }

        public bool Missing { get { return this.missing; } }

        public string MissingFullname { get { return this.missingFullname; } }
        /// <summary>
        /// Object must already be set, for example by Default. Bind searches the public static
        /// methods when the target resolves to a Type, or the public instance methods of the
        /// target's ReturnType otherwise, and binds the one whose ToString() equals fullname. A
        /// method whose return type is a bare generic parameter reports System.Object until
        /// MakeGeneric closes it. With no match the method is cleared, and missing is raised only
        /// for a non-empty name.
        /// </summary>
        public void Bind(string fullname)
        {
            Type type = DataNode.AsType(Object);
            bool isStaticBind = true;
            if (type == null)
            {
                type = Object.ReturnType;
                isStaticBind = false;
            }
            MethodInfo[] methodls = type.GetMethods(BindingFlags.Public |
                (isStaticBind ? BindingFlags.Static : BindingFlags.Instance));
            int bindx = -1;
            for (int i = 0; i < methodls.Length; i++)
            {
                if (methodls[i].ToString() == fullname)
                {
                    bindx = i;
                    break;
                }
            }
            if (bindx >= 0)
            {
                this.method = methodls[bindx];
                if (this.method.ReturnType.IsGenericParameter)
                {
                    this.ReturnType = typeof(System.Object);
                }
                else
                {
                    this.ReturnType = this.method.ReturnType;
                }
                this.missing = false;
                this.missingFullname = null;
            }
            else
            {
                this.method = null;
                this.ReturnType = typeof(System.Object);
                if (!String.IsNullOrEmpty(fullname))
                {
                    this.missing = true;
                    this.missingFullname = fullname;
                }
                else
                {
                    this.missing = false;
                    this.missingFullname = null;
                }
            }
        }

        /// <summary>
        /// Closes the bound generic method definition with GenericTypes; any null slot returns
        /// false without changing anything. A wrong count, a broken constraint, or a method that is
        /// not a generic definition makes MakeGenericMethod throw, which is reported as false.
        /// Example: T Foo&lt;T&gt;(T) with [string] becomes string Foo&lt;string&gt;(string), and
        /// ReturnType becomes string.
        /// </summary>
        public bool MakeGeneric()
        {
            if (this.method == null) { return false; }

            //Check
            for (int i = 0; i < GenericTypes.Count; i++)
            {
                if (GenericTypes[i] == null)
                {
                    return false;
                }
            }
            try
            {
                MethodInfo info = this.method.MakeGenericMethod(GenericTypes.ToArray());
                if (info != null)
                {
                    this.method = info;
                    this.ReturnType = this.method.ReturnType;
                    return true;
                }
                else
                {
                    ReturnType = typeof(System.Object);
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Appends a default DataNode per parameter. Unknown types get an Empty placeholder, enums
        /// get an enum node, list types get a list node built from the declared type, and other
        /// kinds get a default of their DataType. ReturnType then becomes the method's declared
        /// return type.
        /// </summary>
        void initMethod()
        {
            ParameterInfo[] pinfols = this.method.GetParameters();
            for (int i = 0; i < pinfols.Length; i++)
            {
                DataType dataty = DataValue.GetDataType(pinfols[i].ParameterType);
                if (dataty == DataType.Unknown)
                {
                    this.Parameters.Add(new DataNode(program).Default(DataType.Empty));
                    continue;
                }
                else if (dataty == DataType.Enum)
                {
                    this.Parameters.Add(new DataNode(program).DefaultEnum(pinfols[i].ParameterType));
                    continue;
                }
                else if (dataty == DataType.IList)
                {
                    this.Parameters.Add(new DataNode(program).DefaultList(pinfols[i].ParameterType));
                    continue;
                }

                this.Parameters.Add(new DataNode(program).Default(dataty));
            }
            ReturnType = method.ReturnType;
        }

        /// <summary>
        /// Resets missing and rebuilds the children. With no method, everything is cleared and the
        /// return type is object. An open generic definition gets one null GenericTypes slot per
        /// type parameter and no parameters, waiting for MakeGeneric. A closed generic method keeps
        /// its GenericTypes and regenerates its parameters. A non-generic method clears
        /// GenericTypes first.
        /// </summary>
        public void InitValue()
        {
            missing = false;
            if (this.method == null)
            {
                this.Parameters.Clear();
                this.GenericTypes.Clear();

                this.ReturnType = typeof(object);
            }
            else if (this.method.IsGenericMethod)
            {
                this.Parameters.Clear();
                if (this.method.IsGenericMethodDefinition)
                {
                    this.GenericTypes.Clear();
                    if (this.method.ReturnType.IsGenericParameter)
                    {
                        this.ReturnType = typeof(System.Object);
                    }
                    else
                    {
                        this.ReturnType = this.method.ReturnType;
                    }
                    Type[] genericArgs = this.method.GetGenericArguments();
                    for (int i = 0; i < genericArgs.Length; i++)
                    {
                        this.GenericTypes.Add(null);
                    }
                }
                else
                {
                    initMethod();
                }
            }
            else
            {
                this.Parameters.Clear();
                this.GenericTypes.Clear();
                initMethod();
            }
            this.Construct();
        }

        public override object Invoke()
        {
            if (this.method != null)
            {
                // By-reference path. Once the call returns, each by-reference slot holds the value
                // the method stored, and that value is written to the program variable named by
                // the argument's VariableNode. Validate only accepts by-reference arguments that
                // are variable nodes.
                if (this.byrefList != null)
                {
                    // The target node is evaluated before the arguments, which are then evaluated
                    // in order.
                    object obj = this.Object.Invoke();
                    for (int i = 0; i < this.paramList.Length; i++)
                    {
                        // True for ordinary and ref arguments and false only for out arguments,
                        // which are not evaluated because the call only writes them.
                        if (!this.byrefList[i] || !this.isoutList[i])
                        {
                            this.paramList[i] = Parameters[i].Invoke();
                        }
                    }
                    object result = this.method.Invoke(obj, this.paramList);
                    for (int i = 0; i < this.paramList.Length; i++)
                    {
                        if (this.byrefList[i])
                        {
                            VariableNode varnode = Parameters[i] as VariableNode;
                            program.SetVariable(varnode.Name, this.paramList[i]);
                        }
                    }
                    return result;
                }
                object target = this.Object.Invoke();
                for (int i = 0; i < this.paramList.Length; i++)
                {
                    paramList[i] = Parameters[i].Invoke();
                }
                return this.method.Invoke(target, paramList);
            }
            return null;
        }

        /// <summary>
        /// The result is cached through validChecked. With no method bound, the node stays valid
        /// and Invoke returns null.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            if (constructed && !validChecked)
            {
                valid = true;
                if (this.method != null)
                {
                    // A static call needs the declaring type to equal the target type exactly, so
                    // a static method inherited from a base type fails. An instance call only
                    // needs the target's ReturnType to be assignable to the declaring type.
                    Type ownertype = DataNode.AsType(this.Object);
                    if (ownertype == null)
                    {
                        if (!method.DeclaringType.IsAssignableFrom(this.Object.ReturnType))
                        {
                            valid = false;
                        }
                    }
                    else
                    {
                        if (this.method.DeclaringType != ownertype)
                        {
                            valid = false;
                        }
                    }
                    if (valid)
                    {
                        // An open generic definition cannot be invoked until MakeGeneric closes
                        // it.
                        if (this.method.IsGenericMethodDefinition)
                        {
                            valid = false;
                        }
                        else
                        {
                            ParameterInfo[] pinfols = method.GetParameters();
                            // Reset so that flags from an earlier validation do not survive a
                            // change of signature.
                            this.byrefList = null;
                            this.isoutList = null;
                            if (pinfols.Length == this.Parameters.Count)
                            {
                                for (int i = 0; i < this.Parameters.Count; i++)
                                {
                                    Type targettype = pinfols[i].ParameterType;
                                    if (typeof(UnityEngine.Object).IsAssignableFrom(targettype)
                                        && DataNode.IsNullObject(Parameters[i]))
                                    {
                                        continue;
                                    }
                                    // A ref or out parameter has a ByRef type such as Int32&,
                                    // which no plain ReturnType is assignable to, so such
                                    // parameters always reach the by-reference branch. There the
                                    // argument must be a VariableNode whose ReturnType accepts the
                                    // element type. For example, with TryParse(string, out int)
                                    // the second child must be an int variable, and byrefList[1]
                                    // and isoutList[1] both become true.
                                    if (!targettype.IsAssignableFrom(Parameters[i].ReturnType))
                                    {
                                        if (targettype.IsByRef)
                                        {
                                            if (byrefList == null)
                                            {
                                                this.byrefList = new bool[Parameters.Count];
                                                this.isoutList = new bool[Parameters.Count];
                                            }
                                            this.byrefList[i] = true;
                                            this.isoutList[i] = pinfols[i].IsOut;
                                            if (!Parameters[i].ReturnType.IsAssignableFrom(targettype.GetElementType())
                                                || Parameters[i].NodeType != RefType.Variable)
                                            {//This method use variable by ref
                                                valid = false;
                                            }
                                        }
                                        else
                                        {
                                            valid = false;
                                        }

                                    }

                                }
                                this.paramList = new object[Parameters.Count];
                                // This is only logged; it does not affect the node's validity.
                                if (!this.method.IsHideBySig)
                                {
                                    Debug.LogError(this.program.ToString() + " " + this.method.ToString() + ": HideBySig=false");
                                }
                            }
                            else
                            {
                                valid = false;
                            }
                        }

                    }
                }
                validChecked = true;
            }
        }

        /// <summary>
        /// The target and the parameters are deep-cloned, while the method and the GenericTypes
        /// entries are shared. The by-reference flags and the buffer are not copied; because
        /// validChecked is false, the clone rebuilds them in Validate.
        /// </summary>
        public override CommandNode Clone()
        {
            MethodNode res = new MethodNode(program);
            res.constructed = true;
            res.validChecked = false;
            res.ReturnType = ReturnType;
            res.Object = Object.Clone();
            res.method = method;
            res.GenericTypes.AddRange(GenericTypes);
            for (int i = 0; i < Parameters.Count; i++)
            {
                res.Parameters.Add(Parameters[i].Clone());
            }
            return res;
        }

        #region Interface
        /// <summary>
        /// The target node comes first, then the parameters in order.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<BaseNode> Children
        {
            get
            {
                yield return Object;
                for (int i = 0; i < this.Parameters.Count; i++)
                {
                    yield return Parameters[i];
                }
            }
        }

        public override void Construct()
        {
            constructed = true;
        }

        public override RefType NodeType
        {
            get { return RefType.Method; }
        }

        #endregion
    }

}
