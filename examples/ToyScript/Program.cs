// Example host: stands in for the CalmScript runtime, which holds and drives the nodes, and for the
// NFC reader and the OID scanner, whose scans are typed in, one a line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using CalmScript;
using Toys;
using Toys.ScriptingNodes;

namespace ToyScript
{
    /// <summary>
    /// Runs one node of each kind in one stage on the lines read from standard input.
    /// </summary>
    internal static class Program
    {
        #region Host

        /// <summary>
        /// Gives every node one shared stage and an ID, inits them, then reads lines until end of
        /// input. Each line runs one command and, only if that command parsed, one update pass.
        /// After input ends, every node is deinitialised and 0 is returned.
        /// </summary>
        private static int Main()
        {
            var stage = new ScriptStage { StageName = "Main", Script = new Script { Name = "ToyScript" } };
            for (int id = 0; id < nodes.Length; ++id)
            {
                // IDs count from 1 in array order, so toyEvent gets 1 and clear gets 8.
                nodes[id].ID = id + 1;
                nodes[id].Stage = stage;
            }
            // Leave the toy for Wait For Toy Scan too.
            toyEvent.SetInput("consumeEvents", false);
            // ID, Stage and the consumeEvents input are all in place before Init is called on any
            // node.
            foreach (var node in nodes)
                node.Init(true);
            // The listener is added after Init, so trace lines written from here on reach the
            // console, such as Dispatch's "consumed by" lines.
            Trace.Listeners.Add(new ConsoleTraceListener());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splitting on spaces with empty entries removed lets runs of spaces separate
                // words. A blank or all-space line gives no words and is skipped without an
                // update.
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;

                try
                {
                    // Run throws FormatException for a wrong value count, an unknown command or an
                    // unknown enum name. The Parse calls throw FormatException or
                    // OverflowException for bad numbers, for example "oid Standard 4294967296",
                    // which is past uint.
                    Run(words);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    Console.Error.WriteLine(e.Message);
                    // A rejected line gets no update pass. Inputs that a partly parsed map or
                    // maprange already set stay set.
                    continue;
                }
                // One update pass follows each accepted line, so a scan typed on this line shows
                // on the events in the same pass.
                UpdateNodes();
            }

            // Deinit runs once end of input is reached.
            foreach (var node in nodes)
                node.Deinit(true);
            return 0;
        }

        /// <summary>
        /// Hands a scan to its manager, or executes an action with the ports given.
        /// </summary>
        private static void Run(string[] words)
        {
            // Command words match case-sensitively, while enum names are parsed ignoring case. For
            // example, "Toy Card 1" is an unknown command, but "toy card 1" reads a Card.
            switch (words[0])
            {
                case "toy":
                    // Expect counts the command word too, so 3 means two values: type and code.
                    Expect(words, 3);
                    // The toy goes straight to ToyEventManager, as a reader would hand it over.
                    // The events report it only in the following UpdateNodes.
                    ToyEventManager.OnToyRead(new ToyEventData { type = ParseEnum<ToyType>(words[1]), code = ulong.Parse(words[2], CultureInfo.InvariantCulture) });
                    break;
                case "oid":
                    Expect(words, 3);
                    OIDScanEventManager.OnOIDScanned(new OIDEventData { type = ParseEnum<OIDTypes>(words[1]), oid = ParseUInt(words[2]) });
                    break;
                case "coord":
                    Expect(words, 3);
                    // Invariant culture makes the period the decimal point whatever the system
                    // culture, as in "coord 1.5 -2".
                    CoordinateEventManager.OnCoordinateScanned(new CoordinateEventData { x = float.Parse(words[1], CultureInfo.InvariantCulture), y = float.Parse(words[2], CultureInfo.InvariantCulture) });
                    break;
                case "map":
                    Expect(words, 4);
                    // Sets the register action's three inputs by port name, then executes it. For
                    // example, after "map Standard 5 7", scanning Standard 5 yields mapped ID 7.
                    register.SetInput("oidType", ParseEnum<OIDTypes>(words[1]));
                    register.SetInput("oid", ParseUInt(words[2]));
                    register.SetInput("mappedID", ParseUInt(words[3]));
                    Execute(register);
                    break;
                case "maprange":
                    Expect(words, 5);
                    // For example, "maprange Standard 10 20 100" maps 10 through 20 to 100 through
                    // 110, with each OID keeping its offset, so 15 maps to 105. An end before the
                    // start maps nothing.
                    registerRange.SetInput("oidType", ParseEnum<OIDTypes>(words[1]));
                    registerRange.SetInput("oidStart", ParseUInt(words[2]));
                    registerRange.SetInput("oidEnd", ParseUInt(words[3]));
                    registerRange.SetInput("mappedIDStart", ParseUInt(words[4]));
                    Execute(registerRange);
                    break;
                case "clear":
                    Expect(words, 1);
                    Execute(clear);
                    break;
                case "wait":
                    // Takes any number of toy types, so it skips Expect. With no words after
                    // "wait", the filter is an empty array, not null.
                    wait.SetInput("filterToys", words.Skip(1).Select(ParseEnum<ToyType>).ToArray());
                    Execute(wait);
                    break;
                default:
                    // Thrown as FormatException so that Main's filter reports it and reads on.
                    throw new FormatException("Unknown command: " + words[0]);
            }
        }

        /// <summary>
        /// Updates every event and each running action once, prints what fired or finished, then
        /// ends the fired events' flows.
        /// </summary>
        private static void UpdateNodes()
        {
            // Fired events are collected and their flows ended only after the actions ran. Each
            // fired event stays busy for the rest of this pass and can fire again in the next.
            var fired = new List<ScriptEvent>();
            foreach (var scriptEvent in nodes.OfType<ScriptEvent>())
            {
                // Update returns nothing, so TimesFired is compared before and after it. A rise
                // means the event occurred in this pass and is printed once.
                int timesFired = scriptEvent.TimesFired;
                scriptEvent.Update(0);
                if (scriptEvent.TimesFired > timesFired)
                {
                    Print(scriptEvent, false);
                    fired.Add(scriptEvent);
                }
            }

            // Iterates a copy, because finished actions are removed from running inside the loop.
            foreach (var action in running.ToArray())
            {
                // An action already done is not updated again, but it is still printed and removed
                // below. An action that finishes inside Execute is therefore reported as done in
                // the same pass.
                if (!action.IsDone)
                    action.Update(0);
                if (action.IsDone)
                {
                    Print(action, true);
                    running.Remove(action);
                }
            }

            foreach (var scriptEvent in fired)
                scriptEvent.EndFlow();
        }
        #endregion

        #region Privates

        /// <summary>
        /// Adds an action to running only once and then executes it, which clears IsDone. A second
        /// "wait" while one still waits restarts it rather than listing it twice.
        /// </summary>
        private static void Execute(ScriptAction action)
        {
            if (!running.Contains(action))
                running.Add(action);
            action.Execute();
        }

        private static void Print(ScriptNode node, bool done)
        {
            // Prints the node name with a colon, then "done" for a finished action, then
            // name=value for each port listed in outputs. Nodes without an entry, such as the
            // register and clear actions, print only their name and "done".
            var parts = new List<string> { node.NodeName + ":" };
            if (done)
                parts.Add("done");
            if (outputs.TryGetValue(node, out string[] names))
                parts.AddRange(names.Select(name => name + "=" + Convert.ToString(node.GetOutput(name), CultureInfo.InvariantCulture)));
            Console.WriteLine(string.Join(" ", parts));
        }

        private static void Expect(string[] words, int count)
        {
            // For example, "toy Card" has 2 words rather than 3, which gives "toy takes 2 values".
            if (words.Length != count)
                throw new FormatException(string.Format("{0} takes {1} values", words[0], count - 1));
        }

        private static uint ParseUInt(string word)
        {
            // Negative or fractional text, or values above 4294967295, throw FormatException or
            // OverflowException, which Main reports.
            return uint.Parse(word, CultureInfo.InvariantCulture);
        }

        private static T ParseEnum<T>(string word) where T : struct, Enum
        {
            // TryParse also accepts numeric text, so IsDefined refuses values no member has. For
            // example, "1" gives Vehicle, while "5" parses but is refused.
            if (!Enum.TryParse(word, true, out T value) || !Enum.IsDefined(value))
                throw new FormatException(string.Format("Unknown {0}: {1}", typeof(T).Name, word));
            return value;
        }

        private static readonly ToyScanScriptEvent toyEvent = new ToyScanScriptEvent();
        private static readonly WaitForToyScanScriptAction wait = new WaitForToyScanScriptAction();
        private static readonly OIDScanScriptEvent oidEvent = new OIDScanScriptEvent();
        private static readonly MappedOIDScanScriptEvent mappedEvent = new MappedOIDScanScriptEvent();
        private static readonly CoordinateScanScriptEvent coordinateEvent = new CoordinateScanScriptEvent();
        private static readonly RegisterMappedOIDScriptAction register = new RegisterMappedOIDScriptAction();
        private static readonly RegisterMappedOIDRangeScriptAction registerRange = new RegisterMappedOIDRangeScriptAction();
        private static readonly ClearMappedOIDsScriptAction clear = new ClearMappedOIDsScriptAction();

        /// <summary>
        /// This order fixes the IDs, the order of Init and Deinit, and the order in which events
        /// are updated.
        /// </summary>
        private static readonly ScriptNode[] nodes =
            { toyEvent, wait, oidEvent, mappedEvent, coordinateEvent, register, registerRange, clear };

        /// <summary>
        /// The output ports printed when a node fires or finishes.
        /// </summary>
        private static readonly Dictionary<ScriptNode, string[]> outputs = new Dictionary<ScriptNode, string[]>
        {
            { toyEvent, new[] { "toyType", "toyCode" } },
            { wait, new[] { "toyType", "toyCode" } },
            { oidEvent, new[] { "oidType", "oid" } },
            { mappedEvent, new[] { "mappedID" } },
            { coordinateEvent, new[] { "X", "Y" } }
        };

        /// <summary>
        /// Actions executed and not yet seen done; UpdateNodes updates only these.
        /// </summary>
        private static readonly List<ScriptAction> running = new List<ScriptAction>();
        #endregion
    }
}
