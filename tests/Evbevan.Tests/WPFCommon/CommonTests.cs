/*
 * Unit tests for the shared WPF helpers: commands, JSON serialization, the view-model base,
 * background workers and URL encoding. Each test builds its own objects and shares no state with
 * the others.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Evdeza.WPF.Common.Commands;
using Evdeza.WPF.Common.Helpers;
using Evdeza.WPF.Common.ViewModels;
using Xunit;

namespace Evbevan.Tests.WPFCommon
{
    public class CommonTests
    {
        /// <summary>
        /// Self returns the same instance, so a serializer that walks properties meets a reference
        /// loop; the serialization assertions rely on that failure.
        /// </summary>
        private class Looped
        {
            public Looped Self => this;
        }

        [Fact]
        public void Command_ExecutesAndAsksItsCanExecute()
        {
            int executed = 0;
            bool allowed = false;
            int notified = 0;
            Command command = new Command(() => executed++, () => allowed);
            command.CanExecuteChanged += (sender, args) => notified++;

            // allowed starts false, so the first query must see the lambda's current value rather
            // than a cached one.
            Assert.False(command.CanExecute(null));
            allowed = true;
            command.NotifyCanExecuteChanged();
            Assert.True(command.CanExecute(null));
            command.Execute(null);

            Assert.Equal(1, executed);
            // Only the single NotifyCanExecuteChanged call raised the event, so the count is
            // exactly one.
            Assert.Equal(1, notified);
            // Without a can-execute delegate the command reports that it can always run.
            Assert.True(new Command(null).CanExecute(null));
        }

        [Fact]
        public void CommandOfT_PassesTheParameterAndDefaultsOtherTypes()
        {
            List<string> received = new List<string>();
            Command<string> command = new Command<string>(received.Add, x => !string.IsNullOrEmpty(x));

            command.Execute("serial");
            // An int is not a string, so the expected list shows the action receiving null, the
            // default for string.
            command.Execute(42);

            Assert.Equal(new[] { "serial", null }, received);
            Assert.True(command.CanExecute("serial"));
            // The int maps to a null string, IsNullOrEmpty is true, and the predicate returns
            // false.
            Assert.False(command.CanExecute(42));
        }

        [Fact]
        public void SerializationHelper_FailuresGiveFalseAndDefault()
        {
            Assert.False(SerializationHelper.TryDeserializeJson("{not json", out Dictionary<string, int> broken));
            Assert.Null(broken);
            Assert.False(SerializationHelper.TryDeserializeJson(string.Empty, out Dictionary<string, int> _));
            // A JSON string cannot become an int, so the default 0 comes back.
            Assert.Equal(0, SerializationHelper.DeserializeJson<int>("\"text\""));
            Assert.False(SerializationHelper.TrySerializeJson(new Looped(), out string json));
            Assert.Null(json);
            Assert.Equal(string.Empty, SerializationHelper.SerializeJson(new Looped()));
            Assert.Equal(3, SerializationHelper.DeserializeJson<Dictionary<string, int>>(SerializationHelper.SerializeJson(new Dictionary<string, int> { ["a"] = 3 }))["a"]);
        }

        [Fact]
        public void ViewModelBase_IsBusyNotifiesIsEnabled()
        {
            ViewModelBase viewModel = new ViewModelBase();
            List<string> changed = new List<string>();
            viewModel.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            // IsEnabled is the inverse of IsBusy, and the expected order is IsBusy then IsEnabled.
            viewModel.IsEnabled = false;

            Assert.True(viewModel.IsBusy);
            Assert.Equal(new[] { "IsBusy", "IsEnabled" }, changed);
        }

        [Fact]
        public void BackgroundWorkers_StartNewAndWaitWhile()
        {
            int ticks = 0;
            ManualResetEventSlim done = new ManualResetEventSlim();
            object result = null;

            BackgroundWorkerkHelper.StartNew((sender, args) => args.Result = "worked", (sender, args) => result = args.Result);
            // Interlocked is used because the condition runs off the test thread; at 1000 the
            // comparison fails, so polling stops at exactly 1000.
            BackgroundWorkerkHelper.WaitWhile(() => Interlocked.Increment(ref ticks) < 1000, (sender, args) => done.Set());

            Assert.True(done.Wait(5000));
            Assert.Equal(1000, ticks);
            // The completion handler may run after done is set, so the result is awaited
            // separately.
            SpinWait.SpinUntil(() => result != null, 5000);
            Assert.Equal("worked", result);
        }

        [Fact]
        public void WebHelper_UrlEncodeRoundTripsAPath()
        {
            // Backslashes, spaces, an ampersand and a non-ASCII letter all have to survive the
            // round trip.
            string path = "C:\\Program Files\\Evbevan & co\\é";

            string encoded = WebHelper.UrlEncode(path);

            Assert.DoesNotContain(" ", encoded);
            Assert.DoesNotContain("&", encoded);
            Assert.Equal(path, WebHelper.UrlDecode(encoded));
            Assert.Equal(string.Empty, WebHelper.UrlEncode(null));
        }
    }
}
