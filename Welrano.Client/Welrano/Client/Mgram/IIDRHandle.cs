/*
 * Holds the fields of one IDR mgram: a subtype byte, a more flag, sender-has-doubt and
 * response-required flags, and six lists. The lists are UGA and DNR, each split into PubSub and
 * PTP, plus PREQ and PREP.
 */
using System.Collections;

namespace Welrano.Client.Mgram
{
    public interface IIDRHandle
    {
        byte getSubType ();
        void setSubType (byte val);

        bool getMore();
        void setMore (bool val);

        bool getSenderHasDoubt ();
        void setSenderHasDoubt (bool val);

        bool getResponseRequired ();
        void setResponseRequired (bool val);

        /// <summary>
        /// The lists are untyped ArrayLists, so the element types are fixed by implementers and
        /// callers, not by this interface.
        /// </summary>
        System.Collections.ArrayList getUGAPubSub();
        void setUGAPubSub (System.Collections.ArrayList val);

        System.Collections.ArrayList getUGAPTP ();
        void setUGAPTP (System.Collections.ArrayList val);

        System.Collections.ArrayList getDNRPubSub ();
        void setDNRPubSub (System.Collections.ArrayList val);

        System.Collections.ArrayList getDNRPTP ();
        void setDNRPTP (System.Collections.ArrayList val);

        System.Collections.ArrayList getPREQ ();
        void setPREQ (System.Collections.ArrayList val);

        System.Collections.ArrayList getPREP ();
        void setPREP (System.Collections.ArrayList val);

        string summaryString ();

    }
}
