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
      // The cast to object makes MediatR resolve handlers by the runtime type, so T need not
      // implement INotification here.
      await _mediator.Publish((object)message);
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
