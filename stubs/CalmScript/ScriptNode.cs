// Stand-in for the CalmScript runtime: the base of every node, with what a host calls on it.
using System;
using System.Reflection;

namespace CalmScript
{
    /// <summary>
    /// A node of a stage, initialised, updated and deinitialised by the host.
    /// </summary>
    public abstract class ScriptNode
    {
        #region Identity

        public int ID { get; set; }

        public ScriptStage Stage { get; set; }

        public ScriptLibrary Library { get; set; }

        /// <summary>
        /// The last part of the path in the node's [ScriptNode] attribute.
        /// </summary>
        public string NodeName
        {
            get
            {
                string path = GetType().GetCustomAttribute<ScriptNodeAttribute>().Path;
                return path.Substring(path.LastIndexOf('/') + 1);
            }
        }
        #endregion

        #region Host Calls

        public void Init(bool stage)
        {
            OnInit(stage);
        }

        public void Deinit(bool stage)
        {
            OnDeinit(stage);
        }

        public virtual void Update(float dt)
        {
        }

        /// <summary>
        /// Sets the input port named so in its [ScriptPort] attribute.
        /// </summary>
        public void SetInput(string name, object value)
        {
            ((IInputPort)GetPort(name)).SetValue(value);
        }

        /// <summary>
        /// Reads the output port named so in its [ScriptPort] attribute.
        /// </summary>
        public object GetOutput(string name)
        {
            return ((IOutputPort)GetPort(name)).Value;
        }
        #endregion

        #region Node Interface

        protected virtual void OnInit(bool stage)
        {
        }

        protected virtual void OnDeinit(bool stage)
        {
        }
        #endregion

        #region Privates

        private object GetPort(string name)
        {
            foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var port = field.GetCustomAttribute<ScriptPortAttribute>();
                if (port != null && port.Name == name)
                    return field.GetValue(this);
            }

            throw new ArgumentException("No port named " + name + " on " + NodeName, nameof(name));
        }
        #endregion
    }
}
