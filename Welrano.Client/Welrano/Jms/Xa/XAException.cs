/*
 * Exception for distributed transaction failures, carrying an X/Open XA status code in the public
 * errorCode field.
 */
namespace Welrano.Jms.Xa
{
    using System;

    public class XAException : Exception
    {
        /// <summary>
        /// Rollback reasons span 100 to 107, with XA_RBBASE and XA_RBEND as the bounds, so a code c
        /// is a rollback when XA_RBBASE &lt;= c &lt;= XA_RBEND.
        /// </summary>
        public const int XA_RBBASE = 100;
        public const int XA_RBROLLBACK = 100;
        public const int XA_RBCOMMFAIL = 101;
        public const int XA_RBDEADLOCK = 102;
        public const int XA_RBINTEGRITY = 103;
        public const int XA_RBOTHER = 104;
        public const int XA_RBPROTO = 105;
        public const int XA_RBTIMEOUT = 106;
        public const int XA_RBTRANSIENT = 107;
        public const int XA_RBEND = 107;
        /// <summary>
        /// Positive codes below 100 report heuristic outcomes and other states that are not errors,
        /// such as read-only.
        /// </summary>
        public const int XA_HEURCOM = 7;
        public const int XA_HEURHAZ = 8;
        public const int XA_HEURRB = 6;
        public const int XA_HEURMIX = 5;
        public const int XA_RETRY = 4;
        public const int XA_RDONLY = 3;
        public const int XA_NOMIGRATE = 9;
        /// <summary>
        /// Negative XAER codes are resource manager errors.
        /// </summary>
        public const int XAER_ASYNC = -2;
        public const int XAER_RMERR = -3;
        public const int XAER_NOTA = -4;
        public const int XAER_INVAL = -5;
        public const int XAER_PROTO = -6;
        public const int XAER_RMFAIL = -7;
        public const int XAER_DUPID = -8;
        public const int XAER_OUTSIDE = -9;


        public int errorCode;

        public XAException()
        {
        }

        public XAException(int i)
        {
            errorCode = i;
        }

        /// <summary>
        /// This constructor, like the parameterless one, leaves errorCode at its default of 0.
        /// </summary>
        public XAException(string str)
            : base(str)
        {
        }
    }
}
