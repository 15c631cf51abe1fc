/*
 * Lets graph code push values into named node input pins inside a MoonSharp graph table, at a
 * fixed time value. SetPinValue looks up the node by name and, based on what it finds, takes one
 * of two paths. A Lua table node gets the value written into its pin table. A userdata wrapping a
 * CSharpNodeWrapper gets the value forwarded through set_input. A missing node, or an entry of any
 * other type, is silently ignored.
 */
using MoonSharp.Interpreter;
using Syvidor.Daltavia.Stubble.Runtime;

namespace Syvidor.Daltavia.Stubble.InteropTypes
{
    internal class LuaGraphExecutionContext : IGraphExecutionContext
    {
        /// <summary>
        /// Evaluation time supplied by whoever creates the context; it stays fixed for the
        /// context's lifetime.
        /// </summary>
        public double Time { get; }

        /// <summary>
        /// Lua table mapping node names to either node tables or CSharpNodeWrapper userdata.
        /// </summary>
        private readonly Table _graph;

        public LuaGraphExecutionContext(Table graph, double time)
        {
            _graph = graph;
            Time = time;
        }

        public void SetPinValue(string nodeName, string pinName, object value)
        {
            if (TryGetNodeData(nodeName, out var nodeTbl, out var nodeWrapper))
            {
                if (nodeTbl != null)
                {
                    SetLuaPinValue(pinName, value, nodeTbl);
                }
                else
                {
                    SetCSharpPinValue(pinName, value, nodeWrapper);
                }
            }
        }

        /// <summary>
        /// Resolves a graph entry into at most one of the two node forms. It returns true only when
        /// one of the out values is set, so callers can tell the two apart by checking nodeTbl for
        /// null.
        /// </summary>
        private bool TryGetNodeData(string nodeName, out Table nodeTbl, out CSharpNodeWrapper nodeWrapper)
        {
            nodeTbl = null;
            nodeWrapper = null;

            var nodeData = _graph.Get(nodeName);
            if (nodeData == null) return false;

            if (nodeData.Type == DataType.Table)
            {
                nodeTbl = nodeData.Table;
                return true;
            }

            if (nodeData.Type == DataType.UserData 
                && nodeData.UserData.Object is CSharpNodeWrapper wrapper)
            {
                nodeWrapper = wrapper;
                return true;
            }

            return false;
        }

        private static void SetCSharpPinValue(string pinName, object value, CSharpNodeWrapper nodeWrapper)
        {
            nodeWrapper.set_input(pinName, value);
        }

        /// <summary>
        /// Walks node.inputs[pinName] and stores the value in that pin table's "value" field. If
        /// "inputs" or the pin is absent or not a table, nothing happens.
        /// </summary>
        private static void SetLuaPinValue(string pinName, object value, Table nodeTbl)
        {
            var inputPin = nodeTbl.Get("inputs");
            if (inputPin == null || inputPin.Type != DataType.Table) return;

            var inputPinData = inputPin.Table.Get(pinName);
            if (inputPinData == null || inputPinData.Type != DataType.Table) return;

            // UserData.Create wraps the CLR object so Lua code reads it as userdata rather than a
            // converted Lua value.
            inputPinData.Table.Set(DynValue.NewString("value"), UserData.Create(value));
        }
    }
}
