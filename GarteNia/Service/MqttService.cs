/*
 * A base worker that runs one MQTT client under an execution mode read from command-line options.
 * ReadFromArgs parses -e/--exec and -i/--index. The constructor builds the client id from
 * BaseClientId and the index; in Anonymous mode the index is replaced by a random number and a
 * clean session is used. OnStart lets subclasses register subscriptions through SubscribeAll
 * before connecting, then polls every 200 ms until the client is connected. In Clean mode a
 * one-shot timer restarts on each received message; once MinCleanDelay passes with no message, it
 * unsubscribes, disconnects, reconnects with the true argument, disconnects again and requests a
 * stop.
 */
using PrirerenStdDatabase.Models;
using PrirerenStd.Workers;
using Mono.Options;
using System.ComponentModel;
using System.Timers;

namespace GarteNia.Service
{
    public abstract class MqttService : Worker
    {
        protected readonly MqttClient _mqttClient;
        protected readonly MqttServiceExecutionTarget _execution;
        protected readonly string _clientId;
        public TimeSpan MinCleanDelay { get; set; } = TimeSpan.FromSeconds(2);
		protected abstract string BaseClientId { get; }

        protected abstract Task SubscribeAll();

		public static (MqttServiceExecutionTarget execution, int index) ReadFromArgs(string[] args)
		{
			var execution = MqttServiceExecutionTarget.Anonymous;
			var index = -1;
			var p = new OptionSet()
			.Add("e|exec=", v =>
			{
				switch (v)
				{
					case "anonymous":
						execution = MqttServiceExecutionTarget.Anonymous;
						break;
					case "persistent":
						execution = MqttServiceExecutionTarget.Persistent;
						break;
					case "clean":
						execution = MqttServiceExecutionTarget.Clean;
						break;
					default:
						throw new InvalidEnumArgumentException($"Wrong value for execution target : '{v}'");
				}
			})
			.Add("i|index=", v => 
			{
				// int.Parse throws on non-numeric text, and 0 passes the range check.
				index = int.Parse(v);
				if(index < 0) throw new ArgumentOutOfRangeException(nameof(index), "Index must be positive");
			});
			p.Parse(args);

			// For example, "-e persistent" without "-i" throws here, while "-e anonymous" alone
			// yields index 0.
			if(execution != MqttServiceExecutionTarget.Anonymous && index < 0)
				throw new ArgumentOutOfRangeException(nameof(index), "Index must be set for non anonymous connection");

			index = index < 0 ? 0 : index;
			return (execution, index);
		}

		public MqttService(MqttScope scope, MqttServiceExecutionTarget execution, int index = 0) 
		{
			_execution = execution;
			bool cleanSession = false;
            if (execution == MqttServiceExecutionTarget.Anonymous)
            {
				// The given index is ignored here: Anonymous ids end in a random number from 10000
				// to 19999, such as "Base-12345".
				index = new Random().Next(10000, 20000);
				cleanSession = true;
            }

			_clientId = $"{BaseClientId}-{index}";
			_mqttClient = new MqttClient(scope, _clientId, null, cleanSession);
		}

        public LivenessResult CheckLiveness
        {
            get
            {
				return _mqttClient.CheckLiveness();
            }
        }

        protected override async Task OnStart()
		{
            await SubscribeAll();
            await _mqttClient.Connect();
			while(!_mqttClient.IsConnected)
			{
				await Task.Delay(200);
			}
			if(_execution == MqttServiceExecutionTarget.Clean)
			{
				// After this delay we consider processes should have already been executed
				// We start again to prune service until last message
				var timer = new System.Timers.Timer()
				{
					Interval = MinCleanDelay.TotalMilliseconds,
					Enabled = true,
					AutoReset = false
				};
                _mqttClient.MessageReceived += (_ =>
				{
					// Stop followed by Start restarts the countdown, so Elapsed fires once, only
					// after MinCleanDelay passes with no message.
					timer.Stop();
					timer.Start();
				});
				timer.Elapsed += async (_, _) =>
				{
					// We need to unsubscribe before disconnecting to erase all time subscriptions
					await _mqttClient.UnsubscribeAll();
					await Task.Delay(200);
					await _mqttClient.Disconnect();
					while(_mqttClient.IsConnected)
					{
						await Task.Delay(200);
					}
					await _mqttClient.Connect(true);
					while(!_mqttClient.IsConnected)
					{
						await Task.Delay(200);
					}
                    await _mqttClient.Disconnect();
                    while (_mqttClient.IsConnected)
                    {
                        await Task.Delay(200);
                    }

                    RequestStop();
                };
			}
        }

        public string ClientId
        {
            get
            {
				return _clientId;
            }
        }
        protected override async Task OnStop() 
		{
			await _mqttClient.Disconnect();
			// In Clean mode a shutdown also makes a reconnect-and-disconnect pass with the true
			// argument, as the timer path does.
			if(_execution == MqttServiceExecutionTarget.Clean)
			{
				await _mqttClient.Connect(true);
				await _mqttClient.Disconnect();
			}
        }
    }
}
