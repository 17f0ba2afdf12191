// Stand-in for the missing Core.RabbitMqTransport package: RabbitMQ.Client on localhost.
using System.Text.Json;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace Core.RabbitMqTransport;

public enum BusConsumingResult { Success, Failure }

public interface IBusConsumer<T> { Task<BusConsumingResult> Consume(T message); }

public interface IBusPublisher<T> { Task Publish(T message, CancellationToken cancellationToken = default); }

public static class BusServiceCollectionExtensions
{
  public static IServiceCollection AddBusPublisherPool<T>(this IServiceCollection services, IConfiguration configuration)
    => services.AddSingleton<IBusPublisher<T>>(new RabbitMqBus<T>(configuration, null));

  public static IServiceCollection AddBusConsumer<TConsumer, T>(this IServiceCollection services, IConfiguration configuration)
    => services.AddScoped(typeof(IBusConsumer<T>), typeof(TConsumer)).AddHostedService(provider => new RabbitMqBus<T>(configuration, provider));
}

public sealed class RabbitMqBus<T>(IConfiguration configuration, IServiceProvider provider) : BackgroundService, IBusPublisher<T>
{
  private readonly Lazy<Task<IChannel>> _channel = new(async () =>
  {
    var channel = await (await new ConnectionFactory().CreateConnectionAsync()).CreateChannelAsync();
    await channel.QueueDeclareAsync(configuration["Queue"] ?? typeof(T).Name, false, false, false);
    return channel;
  });

  public async Task Publish(T message, CancellationToken cancellationToken = default)
  {
    var channel = await _channel.Value;
    await channel.BasicPublishAsync("", channel.CurrentQueue, JsonSerializer.SerializeToUtf8Bytes(message), cancellationToken);
  }

  protected override async Task ExecuteAsync(CancellationToken stoppingToken)
  {
    var channel = await _channel.Value;
    var receiver = new AsyncEventingBasicConsumer(channel);
    receiver.ReceivedAsync += async (_, delivery) =>
    {
      using var scope = provider.CreateScope();
      var consumer = scope.ServiceProvider.GetRequiredService<IBusConsumer<T>>();
      if (await consumer.Consume(JsonSerializer.Deserialize<T>(delivery.Body.Span)) == BusConsumingResult.Success)
        await channel.BasicAckAsync(delivery.DeliveryTag, false);
      else await channel.BasicNackAsync(delivery.DeliveryTag, false, true);
    };
    await channel.BasicConsumeAsync(channel.CurrentQueue, false, receiver, stoppingToken);
  }
}
