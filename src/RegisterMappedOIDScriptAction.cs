/*
 * Registers a single OID of a given type under a given mapped ID by passing the three input values
 * to OIDScanEventManager.RegisterMappedOID, then finishes in the same execution.
 */
using CalmScript;

namespace Toys.ScriptingNodes
{
    /// <summary>
    /// Registers a mapped OID for future scans.
    /// </summary>
    [ScriptNode("Actions/Toys/Register Mapped OID", "Registers a mapped OID for future scans.")]
    public sealed class RegisterMappedOIDScriptAction : ScriptAction
    {
        #region Input/Output Ports

        [ScriptPort("oidType", "The OID type.")]
        private readonly InputPort<OIDTypes> oidType = new InputPort<OIDTypes>();

        [ScriptPort("oid", "The OID.")]
        private readonly InputPort<uint> oid = new InputPort<uint>();

        [ScriptPort("mappedID", "The mapped ID.")]
        private readonly InputPort<uint> mappedID = new InputPort<uint>();

        #endregion

        #region ScriptAction Interface

        protected override void OnExecuted()
        {
            // Each cast reads the port's current value, and the values are forwarded unchanged.
            OIDScanEventManager.RegisterMappedOID((OIDTypes)oidType, (uint)oid, (uint)mappedID);
            // Done at once, so the action takes no further updates.
            SetAsDone();
        }

        #endregion
    }
}
