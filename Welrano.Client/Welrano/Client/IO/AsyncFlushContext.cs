/*
 * Holds the state of one asynchronous flush: the dispatcher and completion handler it reports
 * through, whether it is in progress, whether it finished synchronously, and any I/O error. The
 * one-argument init rebinds only the dispatcher and keeps the existing handler.
 */
using System;
using Welrano.Client.IO;
using Welrano.Client.Evs;

namespace Welrano.Client.IO
{
    public class AsyncFlushContext
    {
        public IEvsDispatcher dispatcher;
        public IIOConnectionFlushCompletionHandler completionHandler;
        public Boolean inProgress = false;
        public Boolean syncCompletion = false;
        public EIOIOException status = null;

        public AsyncFlushContext(IEvsDispatcher dispatcher, IIOConnectionFlushCompletionHandler completionHandler)
        {
            init(dispatcher, completionHandler);
        }

        public virtual void init(IEvsDispatcher dispatcher, IIOConnectionFlushCompletionHandler completionHandler)
        {
            this.dispatcher = dispatcher;
            this.completionHandler = completionHandler;
        }

        public virtual void init(IEvsDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }
    }
}
