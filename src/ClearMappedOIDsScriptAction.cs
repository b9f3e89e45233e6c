using CalmScript;

namespace Toys.ScriptingNodes
{
    /// <summary>
    /// Clears out all of the current mapped OIDs.
    /// </summary>
    [ScriptNode("Actions/Toys/Clear Mapped OIDs", "Clears out the currently mapped OIDs for future scans.")]
    public sealed class ClearMappedOIDsScriptAction : ScriptAction
    {
        #region ScriptAction Interface

        protected override void OnExecuted()
        {
            // The mappings live in the shared manager, so this affects every mapped OID event, not
            // just nodes in this script.
            OIDScanEventManager.ClearMappedOIDs();
            SetAsDone();
        }

        #endregion
    }
}
