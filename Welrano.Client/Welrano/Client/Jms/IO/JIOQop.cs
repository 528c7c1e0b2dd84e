/*
 * Holds a quality-of-protection code for IQop; setProtection accepts only 0, 1 or 2 and otherwise
 * throws EUnknownQop.
 */
using Welrano.Client.Security.Misc;

namespace Welrano.Client.Jms.IO
{
  internal sealed class JIOQop : IQop
  {

    private short m_qop;

    internal JIOQop(short qop)
    {
      m_qop = qop;
    }

    public void setProtection(short qop)
    {
      // validate qop
      if (qop != 1 && qop != 0 && qop != 2)
      {
        throw new EUnknownQop(qop);
      }

      m_qop = qop;
    }

    public short getProtection()
    {
      return m_qop;
    }
  }
}
