/*
 * Bridges MediatR notifications of type T out to the bus by publishing each one this handler
 * receives.
 */
using System.Threading;
using System.Threading.Tasks;

using MediatR;

namespace Core.RabbitMqTransport.MediatR;

public sealed class BusEventGenericEmitter<T> : INotificationHandler<T> where T: INotification
{
  private readonly IBusPublisher<T> _busPublisher;

  public BusEventGenericEmitter(IBusPublisher<T> busPublisher)
  {
    _busPublisher = busPublisher;
  }

  public Task Handle(T notification, CancellationToken cancellationToken)
  {
    // Returning the publisher's task lets MediatR's caller await the bus send.
    return _busPublisher.Publish(notification, cancellationToken: cancellationToken);
  }
}
