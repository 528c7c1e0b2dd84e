namespace Welrano.Jms.Ext
{
    /**
     * This interface is implemented by any object that wishes to be notified of
     * changes to the state of its associated Connection.
     * @see Welrano.Jms.Ext.Connection#setConnectionStateChangeListener
     * @see Welrano.Jms.Ext.Connection#getConnectionStateListener
     */
    public interface ConnectionStateChangeListener
    {
        /// <summary>
        /// Compare state with the connection-state values in Constants, ACTIVE (0) through CLOSED
        /// (3).
        /// </summary>
        void connectionStateChanged(int state);
    }
}
