/*
 * Runs one side of a Greeting bus demo, chosen by the first argument, which must be present:
 * "consume" registers Greeting for consumption from the bus and runs the host until it stops, and
 * any other value registers Greeting for emission and publishes one Greeting per remaining
 * argument through MediatR.
 */
#:package Microsoft.Extensions.Hosting@10.0.0
#:project ../src/Core.RabbitMqTransport.MediatR.csproj
#:property PublishAot=false
using Core.RabbitMqTransport.MediatR;

using MediatR;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

var builder = Host.CreateApplicationBuilder();
builder.Services.AddMediatR(c => c.RegisterServicesFromAssemblyContaining<Greeting>());
if (args[0] == "consume") builder.Services.ConsumeEventFromBus<Greeting>(builder.Configuration);
else builder.Services.EmitEventToBus<Greeting>(builder.Configuration);
var host = builder.Build();
if (args[0] == "consume") await host.RunAsync();
// In emit mode the host is never started, and publishing needs only the built service provider.
foreach (var word in args[1..]) await host.Services.GetRequiredService<IMediator>().Publish(new Greeting(word));

record Greeting(string Text) : INotification;

class GreetingHandler : INotificationHandler<Greeting>
{
  public Task Handle(Greeting greeting, CancellationToken cancellationToken) => Console.Out.WriteLineAsync($"Greeting: {greeting.Text}");
}
