/*
 * Checks that a Ping published through MediatR on an emitting provider reaches PingHandler on a
 * separately built consuming provider, and that a consumer whose handler throws reports Failure;
 * PingHandler writes each text into that provider's singleton channel.
 */
using System.Threading.Channels;

using MediatR;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Xunit;

#pragma warning disable CS0618
namespace Core.RabbitMqTransport.MediatR.Tests;

public record Ping(string Text) : INotification;

public class PingHandler(Channel<string> inbox) : INotificationHandler<Ping>
{
  public Task Handle(Ping ping, CancellationToken cancellationToken) => inbox.Writer.WriteAsync(ping.Text).AsTask();
}

public class BusTests
{
  private static readonly ConfigurationManager Bus = new() { ["Queue"] = $"{Guid.NewGuid()}" };
  private readonly ServiceProvider _consuming = Services().ConsumeEventFromBus<Ping>(Bus).BuildServiceProvider();

  private static IServiceCollection Services() => new ServiceCollection().AddBusMediatRServices().AddLogging()
    .AddSingleton(Channel.CreateUnbounded<string>()).AddMediatR(c => c.RegisterServicesFromAssemblyContaining<Ping>());

  [Fact(Timeout = 30000)]
  public async Task EmittedNotificationsReachTheConsumingSide()
  {
    var emitting = Services().EmitEventToBus<Ping>(Bus).BuildServiceProvider();
    await _consuming.GetRequiredService<IHostedService>().StartAsync(default);
    foreach (var text in new[] { "one", "two" }) await emitting.GetRequiredService<IMediator>().Publish(new Ping(text));
    // Take(2) stops after both texts arrive, but the channel is never completed here, so a lost
    // message leaves the read waiting until the 30-second timeout.
    Assert.Equal(["one", "two"], await _consuming.GetRequiredService<Channel<string>>().Reader.ReadAllAsync().Take(2).ToArrayAsync());
  }

  [Fact]
  public async Task ConsumeReportsFailureWhenAHandlerThrows()
  {
    // After the writer is completed, PingHandler's WriteAsync fails, and that handler failure is
    // what Consume must turn into Failure.
    _consuming.GetRequiredService<Channel<string>>().Writer.Complete();
    Assert.Equal(BusConsumingResult.Failure, await _consuming.GetRequiredService<IBusConsumer<Ping>>().Consume(new("x")));
  }
}
