/*
 * Carries a transaction request: chained and Xonce flags, a type code, reply tracking, an int TID
 * and a string transaction id, a client id, a lifespan, and a channel id and state. summaryString
 * and opStr give text forms.
 */
using System;

namespace Welrano.Client.Mgram
{
    public interface ITXNRequestHandle
    {
        bool getChained();

        void setChained(bool val);

        bool getXonce();
        void setXonce(bool val);

        /// <summary>
        /// The request kind is getType here, while IExtendedTXNRequestHandle calls it getOp.
        /// </summary>
        int getType();
        void setType(int val);

        int getReplyTracking();
        void setReplyTracking(int val);

        int getTID();
        void setTID(int val);

        long getClientId();
        void setClientId(long val);

        String getTransactionId();
        void setTransactionId(String val);

        long getLifespan();
        void setLifespan(long val);

        String getChannelID();
        void setChannelID(String val);

        int getChannelState();
        void setChannelState(int val);
        string summaryString();

        string opStr();
    }
}
