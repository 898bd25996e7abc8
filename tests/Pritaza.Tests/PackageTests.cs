/*
 * Tests small parts of the packages in isolation. OpenUrl and SendEmail are checked through what
 * they print to the console. The publish/subscribe values and the wrappers that turn Button,
 * Slider and Toggle events into subscriptions are checked through what subscribers receive, and
 * the settings singleton is checked through its asset. Only PubSubTests build game objects, so
 * only they derive from SceneTest for an empty scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pritaza.UIToolkit.Setting;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pritaza.Tests
{
    public class OpenUrlTests
    {
        [Fact]
        public void OpenUrl_passes_the_url_and_SendEmail_escapes_subject_and_body_only()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Output is captured in a StringWriter. The console is restored in finally so a
            // failing call doesn't leave later tests writing into it.
            Console.SetOut(output);
            try
            {
                OpenUrlExtension.OpenUrl("https://example.com/?a=b");
                OpenUrlExtension.SendEmail("a+b@example.com", "Hi & bye?", "line one\nx=1");
            }
            finally
            {
                Console.SetOut(console);
            }
            // The URL passes unchanged. In the mailto link only subject and body are
            // percent-escaped (space %20, & %26, ? %3F, newline %0A, = %3D), and the address keeps
            // its '+'. The final "" comes from the trailing newline.
            Assert.Equal(new[] { "OpenURL: https://example.com/?a=b", "OpenURL: mailto:a+b@example.com?subject=Hi%20%26%20bye%3F&body=line%20one%0Ax%3D1", "" },
                output.ToString().Split(Environment.NewLine));
        }
    }

    public class PubSubTests : SceneTest
    {
        [Fact]
        public void PubSubValue_hands_the_current_value_to_a_new_subscriber_and_drops_equal_values()
        {
            // Subscribing delivers the held 3 at once. SetValue(3) and the second SetValue(5)
            // equal the held value and are dropped, and the cast reads the value.
            PubSubValue<int> value = new PubSubValue<int>(3);
            List<int> seen = new List<int>();
            value.Subscribe(seen.Add);
            value.SetValue(3);
            value.SetValue(5);
            value.SetValue(5);
            Assert.Equal(new[] { 3, 5 }, seen);
            Assert.Equal(5, (int)value);
        }

        [Fact]
        public void NotificationValue_publishes_every_set_and_keeps_no_value()
        {
            NotificationValue<string> value = new NotificationValue<string>();
            List<string> seen = new List<string>();
            value.Subscribe(seen.Add);
            value.SetValue("a");
            value.SetValue("a");
            Assert.Equal(new[] { "a", "a" }, seen);
            // NotificationValue holds nothing between sets, so reading it throws.
            Assert.Throws<Exception>(() => value.GetValue());
        }

        [Fact]
        public void Unsubscribe_removes_one_of_a_duplicate_pair()
        {
            NotificationValue<int> value = new NotificationValue<int>();
            int calls = 0;
            // The same delegate is subscribed twice, and one Unsubscribe removes only one of the
            // two.
            Subscriber<int> count = v => calls++;
            value.Subscribe(count);
            value.Subscribe(count);
            value.Unsubscribe(count);
            value.SetValue(1);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void Wrappers_forward_clicks_sets_and_flips_until_unsubscribed()
        {
            // The Button component itself is kept, because the click subscriber receives it and
            // the expected list compares against it.
            Button button = new GameObject("Button", typeof(Button)).GetComponent<Button>();
            GameObject slider = new GameObject("Slider", typeof(Slider));
            GameObject toggle = new GameObject("Toggle", typeof(Toggle));
            List<object> seen = new List<object>();
            Subscriber<Button> clicked = b => seen.Add(b);
            Subscriber<float> set = v => seen.Add(v);
            Subscriber<bool> flipped = v => seen.Add(v);
            PubSubButton buttons = button.ToPubSub();
            PubSubSlider sliders = slider.ToPubSubSlider();
            PubSubToggle toggles = toggle.ToPubSubToggle();
            buttons.Subscribe(clicked);
            buttons.Subscribe(clicked);
            sliders.Subscribe(set);
            toggles.Subscribe(flipped);
            // Two subscriptions less one leave a single click in seen.
            buttons.Unsubscribe(clicked);
            Player.Click("Button");
            Player.Set("Slider", 0.5f);
            Player.Click("Toggle");
            Assert.Equal(new object[] { button, 0.5f, true }, seen);

            // This removes the last click subscription and the other two, so nothing more arrives
            // and the count stays 3.
            buttons.Unsubscribe(clicked);
            sliders.Unsubscribe(set);
            toggles.Unsubscribe(flipped);
            Player.Click("Button");
            Player.Set("Slider", 0.25f);
            Player.Click("Toggle");
            Assert.Equal(3, seen.Count);
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void Instance_is_the_shipped_asset_with_its_panel_settings()
        {
            // Instance hands back the same object each time, with its PanelSettings asset
            // attached.
            Assert.Same(Settings.Instance, Settings.Instance);
            Assert.Equal("UI-Toolkit-PanelSettings", Settings.Instance.PanelSettings.name);
        }
    }
}
