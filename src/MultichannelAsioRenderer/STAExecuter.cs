using System;
using System.Threading;

namespace MultichannelAsioRenderer
{
    /// <summary>
    /// Runs a function on a new single-threaded-apartment thread, waits for it and returns its result;
    /// COM drivers such as ASIO drivers must be created on an STA thread.
    /// </summary>
    public class STAExecuter<T>
    {
        private readonly Func<T> function;
        private T result;

        public STAExecuter(Func<T> function)
        {
            this.function = function;
        }

        public T Start()
        {
            var thread = new Thread(() => result = function());
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return result;
        }
    }
}
