using System;
using System.Collections.Generic;

namespace BelteMex.ProgramTool.Command
{
    /// <summary>
    /// Common ground of every program node: the shared program, the built flag and the cached
    /// validity. Validate here only visits the children; each node works out its own validity in
    /// its override after calling it.
    /// </summary>
    public abstract class BaseNode
    {
        protected ICommandProgram program;
        protected bool constructed;
        protected bool valid;
        protected bool validChecked;

        protected BaseNode(ICommandProgram program)
        {
            this.program = program;
        }

        public abstract IEnumerable<BaseNode> Children { get; }

        public abstract void Construct();

        public virtual void Validate()
        {
            foreach (var child in Children)
            {
                if (child != null)
                {
                    child.Validate();
                }
            }
        }

        /// <summary>
        /// Clears the cached validity of this node and of the whole tree below it.
        /// </summary>
        public void ResetValidCheck()
        {
            valid = false;
            validChecked = false;
            foreach (var child in Children)
            {
                if (child != null)
                {
                    child.ResetValidCheck();
                }
            }
        }

        public bool ValidChecked
        {
            get { return validChecked; }
        }

        /// <summary>
        /// True when this node and every node below it have been checked and found valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (!validChecked || !valid)
                {
                    return false;
                }
                foreach (var child in Children)
                {
                    if (child != null && !child.IsValid)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Index of the node's record in its record list, written on load.
        /// </summary>
        public int SerializeIndex { get; set; }
    }

    /// <summary>
    /// A node that does something and reports flow through the program's break, leave and
    /// continue flags.
    /// </summary>
    public abstract class StatementNode : BaseNode
    {
        protected StatementNode(ICommandProgram program) : base(program)
        {
        }

        public abstract StatementType NodeType { get; }

        public abstract void Invoke();

        public abstract StatementNode Clone();
    }

    /// <summary>
    /// A node that gives a value. ReturnType is the static type of what Invoke returns; parents
    /// check it when they validate.
    /// </summary>
    public abstract class CommandNode : BaseNode
    {
        protected CommandNode(ICommandProgram program) : base(program)
        {
        }

        public Type ReturnType { get; set; }

        public abstract RefType NodeType { get; }

        public abstract object Invoke();

        public abstract CommandNode Clone();
    }
}
