/*
 * Tracks queued input size, and its high-priority share, against per-priority limits, and tells an
 * IJIOQuencher the lowest priority still allowed to enqueue. Lower priorities stop earlier, and
 * each resumes only once the size drops 1000 below its stop size. Add updates the sizes and then
 * recomputes the minimum priority: a positive size can only raise it, a non-positive size only
 * lower it. hasRoom answers per message without changing state.
 */
using System;

using Welrano.Client;
using Welrano.Client.Util;
using Welrano.Client.Mgram;

/// <summary>
/// JIOPrioQueueLimiter is used to track input queue size against a limit 
/// and to specify hysteresis behavior for flow-control.
/// </summary>
namespace Welrano.Client.Jms.IO
{
  internal sealed class JIOPrioQueueLimiter
  {
    //-------------------------------------------------------------------------
    // instance variables
    //-------------------------------------------------------------------------

    private int m_normSize;

    /// <summary>
    /// Indexed by user priority; priority i is refused once m_normSize reaches this.
    /// </summary>
    private int[] m_normStopSize;

    /// <summary>
    /// Stop size minus 1000, the size below which priority i is readmitted.
    /// </summary>
    private int[] m_normStartSize;

    /// <summary>
    /// High-priority bytes are counted here and also in m_normSize.
    /// </summary>
    private int m_hiSize;

    private int m_hiStopSize;

    private int m_hiStartSize;

    private IJIOQuencher m_quencher;

    private bool m_sizeError;

    //-------------------------------------------------------------------------
    // package private instance variables
    //-------------------------------------------------------------------------

    internal int m_minPriority;

    //-------------------------------------------------------------------------
    // constructors
    //-------------------------------------------------------------------------

    internal JIOPrioQueueLimiter(int normLimit, int minSize, int hiLimit, IJIOQuencher quencher) {
      /* reset normal priority limits */

      m_normStartSize = new int[10];
      m_normStopSize = new int[10];
      m_minPriority = 0;

      // With normLimit 1,000,000 and minSize 5000, the top priority stops at 1,000,000 and starts
      // at 999,000, while the one three below stops at 985,000. With normLimit 20,000, the
      // priority five below the top gets -5,000 and the constructor throws.
      for (int i = 0; i <= MgramConstants.MAX_USER_PRIORITY; ++i) {
        m_normStopSize[i] = normLimit - ((MgramConstants.MAX_USER_PRIORITY - i) * minSize);
        m_normStartSize[i] = m_normStopSize[i] - 1000;

        if ((m_normStopSize[i] < 0) || (m_normStartSize[i] < 0)) {
          throw new ApplicationException("Internal Error: PrioQueueLimiter constructed with incorrectly chosen parameters: max = " + normLimit + ", min per prio = " + minSize + ", hi prio = " + hiLimit);
        }
      }

      /* reset high priority limits */
      m_hiStopSize = hiLimit;
      m_hiStartSize = hiLimit - 1000;
      m_quencher = quencher;
    }

    //-------------------------------------------------------------------------
    // package private methods
    //-------------------------------------------------------------------------

    internal void Add(int size, int priority) {
      // Sizes must change first, because updateMinPriority reads them.
      updateSize(size, priority);
      updateMinPriority(size);
    }

    /// <summary>
    /// A negative size removes; the counters are already changed when EAssertFailure is thrown.
    /// </summary>
    internal void updateSize(int size, int priority) {
      m_normSize += size;

      if (priority == MgramConstants.HIGH_PRIORITY) {
        m_hiSize += size;
      }

      if ((m_normSize < 0) || (m_hiSize < 0)) {
        throw new EAssertFailure("negative queue size");
      }
    }

    internal void updateMinPriority(int size) {
      int minPriority = m_minPriority;

      if (size > 0) {
        while ((minPriority <= MgramConstants.MAX_USER_PRIORITY) && (m_normStopSize[minPriority] <= m_normSize)) {
          ++minPriority;
        }

        // With every user priority blocked, high priority is blocked too once its own stop size is
        // reached.
        if ((minPriority == MgramConstants.HIGH_PRIORITY) && (m_hiSize >= m_hiStopSize)) {
          ++minPriority;
        }
      }
      else {
        // From fully blocked, high priority is readmitted if either its own size or the total
        // falls below its start size.
        if (minPriority == (MgramConstants.HIGH_PRIORITY + 1)) {
          if ((m_hiSize < m_hiStartSize) || (m_normSize < m_normStartSize[MgramConstants.MAX_USER_PRIORITY])) {
            --minPriority;
          }
        }

        if (minPriority <= MgramConstants.HIGH_PRIORITY) {
          while ((minPriority > 0) && (m_normStartSize[minPriority - 1] > m_normSize)) {
            --minPriority;
          }
        }
      }

      // The quencher is told only on change; its exceptions are swallowed after m_minPriority is
      // stored.
      if (minPriority != m_minPriority) {
        try {
          m_minPriority = minPriority;
          m_quencher.setMinEnqueuePriority(m_minPriority);
        }
        catch (Exception) {
        }
      }
    }

    internal bool hasRoom(int size, int priority) {
      if (priority == MgramConstants.HIGH_PRIORITY) {
        // An empty queue always has room; otherwise high priority fits within its own limit or
        // within the top user limit.
        return ((m_hiSize + size) <= m_hiStopSize) || (m_normSize == 0) || ((m_normSize + size) <= m_normStopSize[MgramConstants.MAX_USER_PRIORITY]);
      }
      else if (priority <= MgramConstants.MAX_USER_PRIORITY) {
        return (m_normSize == 0) || ((m_normSize + size) <= m_normStopSize[priority]);
      }

      // Any other priority is never limited.
      return true;
    }

    /// <summary>
    /// Unlike updateMinPriority, exceptions from the quencher propagate here.
    /// </summary>
    internal void reset() {
      m_normSize = 0;
      m_hiSize = 0;

      if (m_minPriority != 0) {
        m_minPriority = 0;
        m_quencher.setMinEnqueuePriority(m_minPriority);
      }
    }

    internal int size() {
      return m_normSize;
    }
  }
}
