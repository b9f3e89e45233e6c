// Stand-in for the CalmScript runtime: the attributes that describe nodes and their ports.
using System;

namespace CalmScript
{
    /// <summary>
    /// Names a node class by its menu path, of which the last part is the node's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptNodeAttribute : Attribute
    {
        public ScriptNodeAttribute(string path, string description)
        {
            Path = path;
            Description = description;
        }

        public string Path { get; }

        public string Description { get; }

        /// <summary>
        /// The full name the class had before, so older scripts still find it.
        /// </summary>
        public string OldClassFullName { get; set; }
    }

    /// <summary>
    /// Names a port field; the runtime binds ports by this name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ScriptPortAttribute : Attribute
    {
        public ScriptPortAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }

        public string Description { get; }
    }

    /// <summary>
    /// Marks a port that may be left without a value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class AllowNullAttribute : Attribute
    {
    }
}
