/*
 * A disposable whose only effect is setting IsDisposed to true, and later Dispose calls change
 * nothing. The internal constructor can create it already disposed.
 */
using System;

namespace UniRx
{
    public class BooleanDisposable : IDisposable, ICancelable
    {
        public bool IsDisposed { get; private set; }
        
        public BooleanDisposable()
        {

        }

        internal BooleanDisposable(bool isDisposed)
        {
            this.IsDisposed = isDisposed;
        }
        
        public void Dispose()
        {
            if (!IsDisposed)
            {
                IsDisposed = true;
            }
        }
    }
}
