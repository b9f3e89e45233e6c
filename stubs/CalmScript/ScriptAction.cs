// Stand-in for the CalmScript runtime: a node that runs when executed until it is done.
namespace CalmScript
{
    /// <summary>
    /// An action, executed by its flow and updated by the host until done.
    /// </summary>
    public abstract class ScriptAction : ScriptNode
    {
        public bool IsDone { get; private set; }

        public void Execute()
        {
            IsDone = false;
            OnExecuted();
        }

        protected abstract void OnExecuted();

        protected void SetAsDone()
        {
            IsDone = true;
        }
    }
}
