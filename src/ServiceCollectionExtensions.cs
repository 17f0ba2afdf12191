/*
 * Connects a type T between MediatR and the bus: consuming registers a bus consumer that
 * republishes each received T through MediatR, and emitting registers a handler that forwards
 * published T notifications to a publisher pool.
 */
using System;

using MediatR;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Core.RabbitMqTransport.MediatR;

// ReSharper disable once InconsistentNaming
public static class ServiceCollectionExtensions
{
  // ReSharper disable once InconsistentNaming
  public static IServiceCollection ConsumeEventFromBus<T>(this IServiceCollection services,
                                                          IConfiguration           busConsumerConfiguration)
  {
    return services.AddBusConsumer<BusEventConsumer<T>, T>(busConsumerConfiguration);
  }


  // ReSharper disable once InconsistentNaming
  public static IServiceCollection EmitEventToBus<T>(this IServiceCollection services,
                                                     IConfiguration           busPublisherConfiguration)
  {
    var eventHandlerType            = typeof(INotificationHandler<>).MakeGenericType(typeof(T));
    // EmitEventToBus has no INotification constraint, so this throws ArgumentException at runtime
    // when T does not implement it.
    var emitterType                 = typeof(BusEventGenericEmitter<>).MakeGenericType(typeof(T));
    // The scoped registration as INotificationHandler<T> is how MediatR finds the emitter.
    services.AddScoped(eventHandlerType, emitterType);
    services.AddBusPublisherPool<T>(busPublisherConfiguration);

    return services;
  }


  [Obsolete("Just use Consume/Emit EventToBus directly w/o this call.")]
  public static IServiceCollection AddBusMediatRServices(this IServiceCollection services)
  {
    // Returns the collection unchanged.
    return services;
  }
}
