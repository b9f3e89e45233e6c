/*
 * Exercises the toy, OID and coordinate nodes against the static managers the way a host does.
 * Each test builds nodes through Node, which sets inputs, inits them and records them, then pushes
 * scans through the managers and calls Update by hand. The managers and the region list are
 * static, so parallel runs are disabled, and Dispose deinitialises every recorded node and clears
 * mappings after each test. MappedIDs turns a list of OIDs into the IDs a fresh mapped event
 * reports, with null where it did not fire, so mapping tests can compare whole arrays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CalmScript;
using Toys.ScriptingNodes;
using Xunit;

// The managers are static, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Toys.Tests
{
    /// <summary>
    /// Drives the nodes as a host does: placed on a stage, initialised, scanned through the
    /// managers and updated.
    /// </summary>
    public sealed class ToyNodeTests : IDisposable
    {
        #region Node Jobs

        [Fact]
        public void ToyScanEventFiresWithTheToy()
        {
            var node = Node<ToyScanScriptEvent>();
            Toy(ToyType.Vehicle, 42);
            node.Update(0);

            Assert.Equal(1, node.TimesFired);
            Assert.Equal(ToyType.Vehicle, node.GetOutput("toyType"));
            Assert.Equal(42UL, node.GetOutput("toyCode"));
        }

        [Fact]
        public void WaitForToyScanFinishesOnAToyInItsFilter()
        {
            // The Figure scan is outside wait's filter, so wait keeps running and the same scan
            // still fires after. Only the Card scan ends the wait, leaving its type and code on
            // wait's outputs.
            var wait = Node<WaitForToyScanScriptAction>("filterToys", new[] { ToyType.Card });
            var after = Node<ToyScanScriptEvent>();
            wait.Execute();
            Toy(ToyType.Figure, 1);
            wait.Update(0);
            after.Update(0);
            Assert.False(wait.IsDone);
            Assert.Equal(1, after.TimesFired);

            Toy(ToyType.Card, 9);
            wait.Update(0);
            Assert.True(wait.IsDone);
            Assert.Equal(ToyType.Card, wait.GetOutput("toyType"));
            Assert.Equal(9UL, wait.GetOutput("toyCode"));
        }

        [Fact]
        public void OIDScanEventFiresWithTheOID()
        {
            var node = Node<OIDScanScriptEvent>();
            OID(OIDTypes.Extended, 1234);
            node.Update(0);

            Assert.Equal(1, node.TimesFired);
            Assert.Equal(OIDTypes.Extended, node.GetOutput("oidType"));
            Assert.Equal(1234U, node.GetOutput("oid"));
        }

        [Fact]
        public void CoordinateScanEventFiresWithTheCoordinate()
        {
            var node = Node<CoordinateScanScriptEvent>();
            CoordinateEventManager.OnCoordinateScanned(new CoordinateEventData { x = 1.5f, y = -2f });
            node.Update(0);

            Assert.Equal(1, node.TimesFired);
            Assert.Equal(1.5f, node.GetOutput("X"));
            Assert.Equal(-2f, node.GetOutput("Y"));
        }

        [Fact]
        public void RegisteredOIDFiresMappedEventAfterTheRawOneIsConsumed()
        {
            var raw = Node<OIDScanScriptEvent>();
            var mapped = Node<MappedOIDScanScriptEvent>();
            // Inputs go in as name, value pairs, and each value must have the port's exact type.
            // The port casts the boxed object to its type, so 5 in place of 5U would fail the
            // cast.
            var register = Node<RegisterMappedOIDScriptAction>(
                "oidType", OIDTypes.Standard, "oid", 5U, "mappedID", 7U);
            // Execute registers the mapping at once, so register is done without any Update, and
            // the next OID scan already maps 5 to 7.
            register.Execute();
            OID(OIDTypes.Standard, 5);
            // Both fire because the manager hands on the mapped ID in a second dispatch after the
            // raw one. Consuming the raw scan therefore does not stop the mapped one.
            raw.Update(0);
            mapped.Update(0);

            Assert.True(register.IsDone);
            Assert.Equal(1, raw.TimesFired);
            Assert.Equal(1, mapped.TimesFired);
            Assert.Equal(7U, mapped.GetOutput("mappedID"));
        }

        [Fact]
        public void RegisteredRangeMapsEachOIDFromItsStart()
        {
            Range(OIDTypes.Standard, 10, 20, 100);

            // For the range 10 through 20 from 100, both ends are included: 10 maps to 100, 15 to
            // 100+5=105 and 20 to 110. The values 9 and 21 lie outside and give null.
            Assert.Equal(new uint?[] { null, 100, 105, 110, null }, MappedIDs(OIDTypes.Standard, 9, 10, 15, 20, 21));
        }

        [Fact]
        public void ClearedOIDsAreNoLongerMapped()
        {
            // The mapping is registered directly on the manager; clear's Execute removes it at
            // once, so OID 5 is unmapped.
            OIDScanEventManager.RegisterMappedOID(OIDTypes.Standard, 5, 7);
            var clear = Node<ClearMappedOIDsScriptAction>();
            clear.Execute();

            Assert.True(clear.IsDone);
            Assert.Equal(new uint?[] { null }, MappedIDs(OIDTypes.Standard, 5));
        }
        #endregion

        #region Dispatch

        [Fact]
        public void ConsumedScanStopsThereAndIsTraced()
        {
            var first = Node<ToyScanScriptEvent>();
            var second = Node<ToyScanScriptEvent>();
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            try
            {
                Toy(ToyType.Card, 1);
            }
            finally
            {
                // Removed in finally, so even a failing scan leaves the global Trace without this
                // listener for later tests.
                Trace.Listeners.Remove(listener);
            }
            first.Update(0);
            second.Update(0);

            Assert.Equal(1, first.TimesFired);
            Assert.Equal(0, second.TimesFired);
            // There is exactly one line because Dispatch writes only when a receiver consumes and
            // then stops. RemoveEmptyEntries drops the empty piece after the final newline.
            Assert.Single(trace.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
            Assert.Contains(first.ReceiverName, trace.ToString());
        }

        [Fact]
        public void UnconsumedScanGoesOn()
        {
            // With consumeEvents off on first, the same scan goes on to second, so both fire once.
            var first = Node<ToyScanScriptEvent>("consumeEvents", false);
            var second = Node<ToyScanScriptEvent>();
            Toy(ToyType.Card, 1);
            first.Update(0);
            second.Update(0);

            Assert.Equal(1, first.TimesFired);
            Assert.Equal(1, second.TimesFired);
        }

        [Fact]
        public void GatedScansAreNeitherTakenNorConsumed()
        {
            // Figure is outside filtered's filter, and disabled's enabledVar is false. Neither
            // fires nor consumes, so the scan reaches last.
            var filtered = Node<ToyScanScriptEvent>("filterToys", new[] { ToyType.Card });
            var disabled = Node<ToyScanScriptEvent>("enabledVar", new ScriptVariable<bool> { Value = false });
            var last = Node<ToyScanScriptEvent>();
            Toy(ToyType.Figure, 1);
            filtered.Update(0);
            disabled.Update(0);
            last.Update(0);

            Assert.Equal(0, filtered.TimesFired);
            Assert.Equal(0, disabled.TimesFired);
            Assert.Equal(1, last.TimesFired);
        }

        [Fact]
        public void DeinitialisedNodeGetsNoScans()
        {
            var node = Node<ToyScanScriptEvent>();
            // After Deinit the node gets no scans. Dispose later deinitialises it a second time.
            node.Deinit(true);
            Toy(ToyType.Card, 1);
            node.Update(0);

            Assert.Equal(0, node.TimesFired);
        }
        #endregion

        #region Queue

        [Fact]
        public void QueuedScansFireOnePerUpdateOnceTheFlowEnds()
        {
            var node = Node<ToyScanScriptEvent>();
            // Two scans arrive before any update. The first Update fires with code 1, and the
            // second does not fire while the flow is busy. After EndFlow, the next Update fires
            // with code 2.
            Toy(ToyType.Card, 1);
            Toy(ToyType.Card, 2);
            node.Update(0);
            node.Update(0);
            Assert.Equal(1, node.TimesFired);
            Assert.Equal(1UL, node.GetOutput("toyCode"));

            node.EndFlow();
            node.Update(0);
            Assert.Equal(2, node.TimesFired);
            Assert.Equal(2UL, node.GetOutput("toyCode"));
        }

        [Fact]
        public void WithoutQueueOnlyTheLatestScanIsKeptAndScansWhileBusyAreDropped()
        {
            // With the queue off, scan 2 replaces scan 1, so the first fire carries code 2. Scan 3
            // comes while the node is still busy, before EndFlow, and is dropped, so TimesFired
            // stays 1.
            var node = Node<ToyScanScriptEvent>("useQueue", false);
            Toy(ToyType.Card, 1);
            Toy(ToyType.Card, 2);
            node.Update(0);
            Assert.Equal(2UL, node.GetOutput("toyCode"));

            Toy(ToyType.Card, 3);
            node.EndFlow();
            node.Update(0);
            Assert.Equal(1, node.TimesFired);
        }
        #endregion

        #region Mapping

        [Fact]
        public void RangeEndingBeforeItsStartMapsNothing()
        {
            // Start 20 and end 10 leave no OID that is both at least 20 and at most 10, so 10 and
            // 20 both give null.
            Range(OIDTypes.Standard, 20, 10, 100);

            Assert.Equal(new uint?[] { null, null }, MappedIDs(OIDTypes.Standard, 10, 20));
        }

        [Fact]
        public void MappingsArePerTypeAndTheLaterRegistrationWins()
        {
            // Later registrations are checked first, so Standard 15 hits the single mapping to 7
            // before the range. Standard 16 still falls in the range, giving 100+6=106. The
            // mapping of 30 holds for Extended only, so Standard 30 is unmapped, and Extended 15
            // lies outside it.
            Range(OIDTypes.Standard, 10, 20, 100);
            OIDScanEventManager.RegisterMappedOID(OIDTypes.Standard, 15, 7);
            OIDScanEventManager.RegisterMappedOID(OIDTypes.Extended, 30, 8);

            Assert.Equal(new uint?[] { 7, 106, null }, MappedIDs(OIDTypes.Standard, 15, 16, 30));
            Assert.Equal(new uint?[] { null, 8 }, MappedIDs(OIDTypes.Extended, 15, 30));
        }
        #endregion

        #region Helpers

        public void Dispose()
        {
            // Each node made in the test is deinitialised, so none of them goes on getting scans
            // from the static managers in the next test.
            foreach (var node in nodes)
                node.Deinit(true);
            // Regions are static too, and clearing them keeps one test's mappings from mapping
            // another test's OIDs.
            OIDScanEventManager.ClearMappedOIDs();
        }

        /// <summary>
        /// Places a node on the stage, sets its inputs from name and value pairs and inits it.
        /// </summary>
        private T Node<T>(params object[] inputs) where T : ScriptNode, new()
        {
            // IDs count from 1 in creation order, as in the host.
            var node = new T { ID = nodes.Count + 1, Stage = stage };
            // The inputs must hold an even number of items, a name followed by its value.
            for (int id = 0; id < inputs.Length; id += 2)
                node.SetInput((string)inputs[id], inputs[id + 1]);
            // Inputs are set before Init, as the host does.
            node.Init(true);
            nodes.Add(node);
            return node;
        }

        private void Range(OIDTypes type, uint oidStart, uint oidEnd, uint mappedIDStart)
        {
            Node<RegisterMappedOIDRangeScriptAction>("oidType", type, "oidStart", oidStart, "oidEnd", oidEnd,
                "mappedIDStart", mappedIDStart).Execute();
        }

        /// <summary>
        /// Scans each OID into a Mapped OID Scan Event of its own; null where it did not fire.
        /// </summary>
        private uint?[] MappedIDs(OIDTypes type, params uint[] oids)
        {
            // A fresh event is used per call, so its TimesFired and outputs reflect only these
            // OIDs.
            var node = Node<MappedOIDScanScriptEvent>();
            var mappedIDs = new uint?[oids.Length];
            for (int id = 0; id < oids.Length; ++id)
            {
                int fired = node.TimesFired;
                OID(type, oids[id]);
                node.Update(0);
                // EndFlow after each scan lets the next OID fire the same node again. A node left
                // busy does not fire, as the queue test shows, so later entries would read null.
                node.EndFlow();
                // A rise in TimesFired marks a fire; otherwise the entry stays null. The output
                // holds a uint, so the unboxing cast holds.
                if (node.TimesFired > fired)
                    mappedIDs[id] = (uint)node.GetOutput("mappedID");
            }
            // The node is deinitialised here so it stops receiving before the test scans anything
            // else.
            node.Deinit(true);
            return mappedIDs;
        }

        private static void Toy(ToyType type, ulong code)
        {
            ToyEventManager.OnToyRead(new ToyEventData { type = type, code = code });
        }

        private static void OID(OIDTypes type, uint oid)
        {
            OIDScanEventManager.OnOIDScanned(new OIDEventData { type = type, oid = oid });
        }

        private readonly List<ScriptNode> nodes = new List<ScriptNode>();
        private readonly ScriptStage stage = new ScriptStage { StageName = "Main", Script = new Script { Name = "Test" } };
        #endregion
    }
}
