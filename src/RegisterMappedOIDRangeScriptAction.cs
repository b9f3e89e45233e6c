/*
 * Registers a range of OIDs of one type with mapped IDs starting at a given value by passing the
 * four input values to OIDScanEventManager.RegisterMappedOIDRegion, then finishes in the same
 * execution.
 */
using System;
using CalmScript;

namespace Toys.ScriptingNodes
{
    /// <summary>
    /// Registers a range of mapped OIDs for future scans.
    /// </summary>
    [ScriptNode("Actions/Toys/Register Mapped OID Range", "Registers a mapped OID for future scans.")]
    public sealed class RegisterMappedOIDRangeScriptAction : ScriptAction
    {
        #region Input/Output Ports

        [ScriptPort("oidType", "The OID type.")]
        private readonly InputPort<OIDTypes> oidType = new InputPort<OIDTypes>();

        [ScriptPort("oidStart", "The start OID.")]
        private readonly InputPort<uint> oidStart = new InputPort<uint>(0);

        [ScriptPort("oidEnd", "The end OID.")]
        private readonly InputPort<uint> oidEnd = new InputPort<uint>(1);

        [ScriptPort("mappedIDStart", "The start of the mapped IDs.")]
        private readonly InputPort<uint> mappedIDStart = new InputPort<uint>(0);

        #endregion

        #region ScriptAction Interface

        protected override void OnExecuted()
        {
            // The casts read each port's current value, and the values are passed on unchanged, so
            // how start, end and the mapped start relate is left to the manager.
            OIDScanEventManager.RegisterMappedOIDRegion((OIDTypes)oidType, (uint)oidStart, (uint)oidEnd,
                (uint)mappedIDStart);
            // The action completes immediately and never waits across updates.
            SetAsDone();
        }

        #endregion
    }
}
