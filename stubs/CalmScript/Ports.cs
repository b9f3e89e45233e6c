// Stand-in for the CalmScript runtime: a node's ports, holding plain values (no bindings).
namespace CalmScript
{
    /// <summary>
    /// An input port as the host sets it by name.
    /// </summary>
    internal interface IInputPort
    {
        void SetValue(object value);
    }

    /// <summary>
    /// An output port as the host reads it by name.
    /// </summary>
    internal interface IOutputPort
    {
        object Value { get; }
    }

    /// <summary>
    /// An input of one value, holding its default until set.
    /// </summary>
    public sealed class InputPort<T> : IInputPort
    {
        public InputPort()
            : this(default(T))
        {
        }

        public InputPort(T defaultValue)
        {
            value = defaultValue;
        }

        /// <summary>
        /// If the port may be bound to another node's output.
        /// </summary>
        public bool AllowBindings { get; set; } = true;

        public T GetValue()
        {
            return value;
        }

        public static explicit operator T(InputPort<T> port)
        {
            return port.GetValue();
        }

        void IInputPort.SetValue(object newValue)
        {
            value = (T)newValue;
        }

        private T value;
    }

    /// <summary>
    /// An input of an array, null until set.
    /// </summary>
    public sealed class ArrayInputPort<T> : IInputPort
    {
        public T[] GetValue()
        {
            return values;
        }

        void IInputPort.SetValue(object newValues)
        {
            values = (T[])newValues;
        }

        private T[] values;
    }

    /// <summary>
    /// An output that the node writes and the runtime reads.
    /// </summary>
    public sealed class OutputPort<T> : IOutputPort
    {
        public T Value { get; set; }

        object IOutputPort.Value
        {
            get { return Value; }
        }
    }
}
