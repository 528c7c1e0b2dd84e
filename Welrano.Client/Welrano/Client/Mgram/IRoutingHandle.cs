using System.Collections;

namespace Welrano.Client.Mgram
{
    /// <summary>
    /// The routing path is an ordered list of node names. addNodeToPath appends to it, and
    /// isNodeInPath checks membership.
    /// </summary>
    public interface IRoutingHandle
    {
        /// <summary> Getter for the routing element at the expense of time.</summary>
        string getRouting ();

        /// <summary>Setter for the routing element of the message.</summary>
        void setRouting (string val);

        /// <summary>Getter for the All routing path(ArrayList of Strings).</summary>
        ArrayList getAllRouting ();

        string getAllRoutingString();

        /// <summary>Check if multihop is set on the routing</summary>
        bool getMultiHopRouting ();

        /// <summary> Note: Do not depend on the value of this getter. This getter will be deprecated in the 7.0.1 release </summary>
        string getSourceRoutingNode ();

        /// <summary>
        /// The GSA publication flag is kept alongside the routing path but set on its own.
        /// </summary>
        bool getGSAPublication ();

        void setGSAPublication (bool val);

        /// <summary>Append a node to the routing</summary>
        void addNodeToPath (string node);

        /// <summary>check mentioned node is in routing path</summary>
        bool isNodeInPath (string targetNode);

        /// <summary>remove the next hop in the routingPath</summary>
        void removeNextRouting (string targetNode);
    }
}
