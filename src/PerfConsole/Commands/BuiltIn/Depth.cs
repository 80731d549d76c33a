/*
 * Implements the "depth" command by handing the call tree and depth to CallTreeData.TrimDepth and
 * returning the tree that method produces.
 */
using System;
using PerfConsole.Commands;
using PerfConsole.Data;

namespace PerfConsole.Commands.BuiltIn {
    public class Depth : ReflectionCommand {
        private static string name = "depth";
        private static string help = "Trim a Call Tree to a set depth, usually the 'trim' command is more interesting than this.";

        public override String Name { get { return name; } }
        public override string Help { get { return help; } }

        public static CallTreeData Invoke(CallTreeData callTree, int depth) {
            return callTree.TrimDepth(depth);
        }
    }
}
