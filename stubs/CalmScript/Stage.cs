// Stand-in for the CalmScript runtime: where a node stands, by name only.
namespace CalmScript
{
    /// <summary>
    /// A stage of a script, holding nodes.
    /// </summary>
    public sealed class ScriptStage
    {
        public string StageName { get; set; }

        /// <summary>
        /// The script of the stage; null for a stage of a library.
        /// </summary>
        public Script Script { get; set; }
    }

    /// <summary>
    /// A script, by name.
    /// </summary>
    public sealed class Script
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A library of nodes, by name.
    /// </summary>
    public sealed class ScriptLibrary
    {
        public string Name { get; set; }
    }
}
