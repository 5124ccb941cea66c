using System;
using System.Collections.Generic;

namespace CALRORIX
{
    /// <summary>
    /// Returned by MessageBroker.Subscribe: disposing it removes the observer from the list.
    /// </summary>
    public class Unsubscriber<T> : IDisposable
    {
        private readonly List<IObserver<T>> _observers;
        private readonly IObserver<T> _observer;

        public Unsubscriber(List<IObserver<T>> observers, IObserver<T> observer)
        {
            _observers = observers;
            _observer = observer;
        }

        public void Dispose()
        {
            _observers.Remove(_observer);
        }
    }
}
