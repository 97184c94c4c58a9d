// Stand-in for the host program's event bus: an in-process Rx subject that carries EventMessages.
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Aurora.Api
{
    public class EventMessage
    {
        public EventMessage(string from, string id, object param)
        {
            From = from;
            Id = id;
            Param = param;
        }

        public string From { get; }
        public string Id { get; }
        public object Param { get; }
    }

    public interface IEventObservable
    {
        IObservable<EventMessage> AsObservable(string id);
    }

    public interface IEventPublisher
    {
        void Publish(EventMessage message);
    }

    public class EventBus : IEventObservable, IEventPublisher
    {
        readonly Subject<EventMessage> _subject = new Subject<EventMessage>();

        public IObservable<EventMessage> AsObservable(string id) => _subject.Where(m => m.Id == id);

        public void Publish(EventMessage message) => _subject.OnNext(message);
    }
}
