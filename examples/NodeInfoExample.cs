/*
 * Prints this machine's NodeInfo to the console for the nodeinfo command.
 */
using System;
using AccountInfoLibrary;

namespace Examples
{
    /// <summary>
    /// nodeinfo: this machine's NodeInfo.
    /// </summary>
    public static class NodeInfoExample
    {
        /// <summary>
        /// Any arguments given are ignored.
        /// </summary>
        public static int Run(string[] args)
        {
            Console.WriteLine(NodeInfo.GetNodeInfo());
            return 0;
        }
    }
}
