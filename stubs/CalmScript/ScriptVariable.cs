// Stand-in for the CalmScript runtime: a variable of a script.
namespace CalmScript
{
    /// <summary>
    /// A value a script keeps and its nodes share.
    /// </summary>
    public sealed class ScriptVariable<T>
    {
        public T Value { get; set; }
    }
}
