using System;
using System.Threading.Tasks;

using MediatR;

using Microsoft.Extensions.Logging;

namespace Core.RabbitMqTransport.MediatR;

public class BusEventConsumer<T>: IBusConsumer<T>
{
  private readonly IMediator _mediator;
  private readonly ILogger<BusEventConsumer<T>> _logger;

  public BusEventConsumer(IMediator mediator, ILogger<BusEventConsumer<T>> logger)
  {
    _mediator = mediator;
    _logger = logger;
  }


  public virtual async Task<BusConsumingResult> Consume(T message)
  {
    try
    {
      // T is not constrained to INotification, so this binds to Publish(object), which resolves
      // handlers by the runtime type.
      await _mediator.Publish(message);
      return BusConsumingResult.Success;
    }
    catch (Exception e)
    {
      _logger.LogError(e, "Exception encountered during bus event consumption.");
      // Exceptions never escape; failure is reported as a result after a short pause.
      await Task.Delay(100);
      return BusConsumingResult.Failure;
    }
  }
}
