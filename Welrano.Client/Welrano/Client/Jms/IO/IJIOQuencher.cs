/*
 * Receives the lowest priority still allowed to enqueue, as JIOPrioQueueLimiter computes it.
 */
namespace Welrano.Client.Jms.IO
{
  internal interface IJIOQuencher
  {
    void setMinEnqueuePriority(int priority);
  }
}
