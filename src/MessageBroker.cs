/*
 * Pushes a tuple of day count, start date and end date to subscribed observers. Subscribe skips an
 * observer already in the list but still returns an Unsubscriber over the shared list.
 */
using Avalonia.Markup.Xaml.MarkupExtensions;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALRORIX
{
    public class MessageBroker:IObservable<(int,DateTime,DateTime)>
    {
        private List<IObserver<(int, DateTime, DateTime)>> _observers = new List<IObserver<(int, DateTime, DateTime)>>();

        public IDisposable Subscribe(IObserver<(int, DateTime, DateTime)> observer)
        {
            if (!_observers.Contains(observer))
            {
                _observers.Add(observer);
            }
            return new Unsubscriber<(int,DateTime,DateTime)>(_observers, observer);
        }

        public void SendMessage(int days,DateTime startDate, DateTime endDate)
        {
            // Each observer gets the values synchronously, in subscription order.
            foreach (var observer in _observers)
            {
                observer.OnNext((days,startDate,endDate));
            }
            ReviewStatisticsUC rs = new ReviewStatisticsUC();
        }
    }
}
