using System;
using System.Collections.Generic;
using Briteza.Common.Logging;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;
using Briteza.Keyboard.Core.Utilities.EventArgs;
using Xunit;

namespace Briteza.Keyboard.Core.Tests
{
    public class KeyEventDispatcherTests
    {
        private class Key : IKey
        {
            public string Id { get; set; }
            public string Label { get; set; }
            public string Icon { get; set; }
            public string Style { get; set; }
        }

        private class NullLog : ILog
        {
            public void Trace(string message) { }
            public void Debug(string message) { }
            public void Info(string message) { }
            public void Warn(string message, Exception ex = null) { }
            public void Error(string message, Exception ex = null) { }
            public void Fatal(string message, Exception ex = null) { }
        }

        [Fact]
        public void Down_up_and_activated_each_reach_their_own_event()
        {
            // The dispatcher is internal and no public class of the library uses it: it is reached by its name.
            var type = typeof(IKey).Assembly.GetType("Briteza.Keyboard.Core.Model.Business.KeyDispatcher.KeyEventDispatcher", true);
            var dispatcher = Activator.CreateInstance(type, new NullLog());
            var seen = new List<string>();
            foreach (var name in new[] { "KeyDown", "KeyUp", "KeyActivated" })
            {
                type.GetEvent(name).AddEventHandler(dispatcher, new EventHandler<ValueEventArgs<IKey>>((s, e) => seen.Add(name + " " + e.Value.Id)));
            }

            var send = type.GetMethod("Send");
            foreach (var keyEvent in new[] { "Down", "Up", "Activated" })
            {
                send.Invoke(dispatcher, new[] { new Key { Id = keyEvent.ToLowerInvariant() }, Enum.Parse(send.GetParameters()[1].ParameterType, keyEvent) });
            }

            Assert.Equal(new[] { "KeyDown down", "KeyUp up", "KeyActivated activated" }, seen);
        }
    }
}
