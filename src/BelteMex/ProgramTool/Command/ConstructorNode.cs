/*
 * Represents a program node that builds an object by reflection: a ConstructorNode holds a target
 * Type, an optional chosen public constructor and one child node per constructor parameter, while
 * ConstructorValue carries plain serializable fields for such a node. The usual order is to set
 * the Type through Default, close it with MakeGeneric if it is an open generic, choose the
 * constructor through Bind or the Constructor property, and then call InitValue to rebuild the
 * parameter children. Validate must succeed before Invoke, because it checks the children against
 * the constructor signature and allocates the argument array that Invoke reuses.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;


namespace BelteMex.ProgramTool.Command
{
    [Serializable]
    public class ConstructorValue : BaseCommandValue
    {
        public string Type;
        public string[] GenericTypes;
        public string ConstructorFullName;
        public CommandRef[] ParametrRef;


    }

    public class ConstructorNode : CommandNode
    {
        public Type Type;
        /// <summary>
        /// Chosen constructor. When it is null, Invoke returns null and Validate marks the node
        /// invalid.
        /// </summary>
        ConstructorInfo ctr;
        /// <summary>
        /// Set by Bind when a non-empty saved signature matched no public constructor.
        /// MissingFullname keeps that text so it can be reported.
        /// </summary>
        bool missing;
        string missingFullname;
        /// <summary>
        /// Argument buffer that every Invoke reuses. Validate allocates it only when the parameter
        /// count matches the constructor.
        /// </summary>
        object[] paramList;

        /// <summary>
        /// One slot per type parameter of an open generic Type. InitValue fills it with nulls, and
        /// MakeGeneric refuses to run until every slot holds a type.
        /// </summary>
        public List<System.Type> GenericTypes = new List<Type>();
        public List<CommandNode> Parameters = new List<CommandNode>();

        public ConstructorNode(ICommandProgram program) : base(program)
        {

        }

        public ConstructorInfo Constructor
        {
            get { return ctr; }
            // A non-null constructor is accepted only when its ReflectedType is exactly Type, so
            // Type must be set first; any other value is ignored without an error. Assigning the
            // same constructor again does nothing once the node is constructed.
            set
            {
                if (ctr != value || !constructed)
                {
                    if (value != null)
                    {
                        if (value.ReflectedType == Type)
                        {
                            this.ctr = value;
                            Construct();
                        }
                    }
                    else
                    {
                        this.ctr = null;
                        Construct();
                    }


                }
            }
        }

        /// <summary>
        /// A null type falls back to the parameterless overload, so the node then targets
        /// System.Object.
        /// </summary>
        public ConstructorNode Default(Type type)
        {
            if (type == null)
            {
                return Default();
            }
            this.Type = type;
            this.ctr = null;
            this.ReturnType = type;
            Construct();
            return this;
        }
        public ConstructorNode Default()
        {
            this.Type = typeof(System.Object);
            this.ctr = null;
            this.ReturnType = typeof(System.Object);
            Construct();
            return this;
        }

        public bool Missing { get { return this.missing; } }

        public string MissingFullname { get { return this.missingFullname; } }
        /// <summary>
        /// Looks up a public instance constructor whose ToString() text equals fullname and binds
        /// it. An open generic Type has no usable constructors yet, so the call only clears the
        /// missing flag and leaves ctr unchanged. When nothing matches, ctr is cleared, and missing
        /// is raised only for a non-empty name; an empty or null name means that no constructor was
        /// chosen, not that one was lost.
        /// </summary>
        public void Bind(string fullname)
        {
            if (Type.IsGenericTypeDefinition)
            {
                missing = false;
                missingFullname = null;
                return;
            }
            ConstructorInfo[] ctrls = Type.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            int bindx = -1;
            for (int i = 0; i < ctrls.Length; i++)
            {
                if (ctrls[i].ToString() == fullname)
                {
                    bindx = i;
                    break;
                }
            }
            if (bindx >= 0)
            {
                this.ctr = ctrls[bindx];
                this.ReturnType = Type;
                this.missing = false;
                this.missingFullname = null;
            }
            else
            {
                this.ctr = null;
                this.ReturnType = Type;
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
        /// Returns true when nothing needs closing, that is, for a non-generic type or an already
        /// constructed one. For an open definition every GenericTypes slot must be filled; a wrong
        /// count or a broken constraint makes MakeGenericType throw, which is reported as false.
        /// Example: Type List&lt;&gt; with GenericTypes [int] replaces Type and ReturnType with
        /// List&lt;int&gt;, and later calls then return true at the IsGenericTypeDefinition check.
        /// </summary>
        public bool MakeGeneric()
        {
            // ReturnType is reset before any early return so that it always follows the current
            // Type.
            this.ReturnType = Type;
            if (!Type.IsGenericType)
            {
                return true;
            }
            if (!Type.IsGenericTypeDefinition)
            {
                return true;
            }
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
                var info = Type.MakeGenericType(GenericTypes.ToArray());
                if (info != null)
                {
                    Type = info;
                    ReturnType = info;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Appends one default DataNode per constructor parameter, so callers must clear Parameters
        /// first. Types that DataValue cannot classify get an Empty placeholder, and enums get a
        /// node built from the concrete enum type. For example, an (int, SomeEnum) constructor
        /// yields an int default node followed by an enum node.
        /// </summary>
        void initMethod()
        {
            ParameterInfo[] pinfols = this.ctr.GetParameters();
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

                this.Parameters.Add(new DataNode(program).Default(dataty));

            }
            this.ReturnType = Type;

        }

        /// <summary>
        /// Rebuilds the children for the current state. An open generic Type gets one null
        /// GenericTypes slot per type parameter (two for a two-parameter definition) and no
        /// parameters. A node with no constructor gets no parameters. Otherwise the parameters are
        /// regenerated from defaults.
        /// </summary>
        public void InitValue()
        {
            if (Type.IsGenericTypeDefinition)
            {
                this.GenericTypes.Clear();
                this.Parameters.Clear();
                Type[] genericArgs = Type.GetGenericArguments();
                for (int i = 0; i < genericArgs.Length; i++)
                {
                    this.GenericTypes.Add(null);
                }
                this.ReturnType = Type;
            }
            else
            if (this.ctr == null)
            {
                this.Parameters.Clear();
                this.ReturnType = this.Type;
            }
            else
            {
                this.Parameters.Clear();
                initMethod();
            }
            this.Construct();
        }

        #region Interface
        /// <summary>
        /// Only the parameter nodes are children; this node has no target object.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<BaseNode> Children
        {
            get
            {
                for (int i = 0; i < this.Parameters.Count; i++)
                {
                    yield return Parameters[i];
                }
            }
        }

        public override RefType NodeType
        {
            get { return RefType.Constructor; }
        }

        public override void Construct()
        {
            constructed = true;
        }

        /// <summary>
        /// Evaluates each parameter node in order into the shared buffer, then calls the
        /// constructor with that buffer. The buffer comes from Validate and its length drives the
        /// loop, so Validate must have run with a matching count first.
        /// </summary>
        public override object Invoke()
        {
            if (this.ctr != null)
            {
                for (int i = 0; i < this.paramList.Length; i++)
                {
                    this.paramList[i] = Parameters[i].Invoke();
                }
                return this.ctr.Invoke(paramList);
            }
            return null;
        }

        /// <summary>
        /// The result is cached through validChecked until that flag is reset. The node is valid
        /// only when a constructor is bound, its parameter count equals Parameters.Count, and every
        /// parameter type accepts the matching child's ReturnType.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            if (constructed && !validChecked)
            {
                if (this.ctr != null)
                {
                    valid = true;
                    ParameterInfo[] pinfols = ctr.GetParameters();
                    if (pinfols.Length == this.Parameters.Count)
                    {
                        for (int i = 0; i < this.Parameters.Count; i++)
                        {
                            // A UnityEngine.Object parameter also accepts a null-object data node
                            // whatever that node's ReturnType, so such an argument can be left
                            // empty.
                            if (typeof(UnityEngine.Object).IsAssignableFrom(pinfols[i].ParameterType)
                                && DataNode.IsNullObject(Parameters[i]))
                            {
                                continue;
                            }
                            if (!pinfols[i].ParameterType.IsAssignableFrom(Parameters[i].ReturnType))
                            {
                                valid = false;
                            }

                        }
                        // Allocated whenever the counts match, even if one of the type checks
                        // failed.
                        this.paramList = new object[Parameters.Count];
                    }
                    else
                    {
                        valid = false;
                    }
                }
                else
                {
                    valid = false;
                }
                validChecked = true;
            }
        }

        /// <summary>
        /// Parameter nodes are cloned deeply, while the constructor and the GenericTypes entries
        /// are shared references. validChecked is false, so the copy has no argument buffer until
        /// it is validated again.
        /// </summary>
        public override CommandNode Clone()
        {
            ConstructorNode res = new ConstructorNode(program);
            res.constructed = true;
            res.validChecked = false;
            res.ReturnType = ReturnType;
            res.Type = this.Type;
            res.ctr = ctr;
            res.GenericTypes.AddRange(this.GenericTypes);
            for (int i = 0; i < Parameters.Count; i++)
            {
                res.Parameters.Add(Parameters[i].Clone());
            }

            return res;
        }
        #endregion
    }
}
