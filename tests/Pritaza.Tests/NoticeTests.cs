/*
 * Drives the notice pop-up as a game and a player would. Each test writes a JSON list and every
 * image it names into its own temporary folder, passes the list's file URI to Notice.Setup, opens
 * the pop-up with Notice.Show, then drags, clicks and waits through Player. The constructor clears
 * Notice's static state and subscribes to NoticeReady before any setup, so published holds only
 * the page counts this test's setups announce. The helpers turn the slider's page images into
 * text, ordered by x with the middle one in brackets, and the dot toggles into marks, so the
 * assertions compare short strings instead of transforms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Pritaza.Tests
{
    /// <summary>Notices as a game sets them up and shows them and a player swipes through them, from a list the test writes.</summary>
    public class NoticeTests : SceneTest
    {
        // An 8x8 PNG.
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAD0lEQVR42mNowAEYhpYEAILzYAEllbNjAAAAAElFTkSuQmCC");
        /// <summary>
        /// There are three pages, and only "a" has an "en" image, kept in a subfolder. A Show("en")
        /// therefore takes that image for "a" and the "th" image for the other pages. The selected
        /// and background dot images are separate fields.
        /// </summary>
        const string List = @"{""pages"": [
            {""name"": ""a"", ""images"": [{""locale"": ""th"", ""url"": ""a_th.png""}, {""locale"": ""en"", ""url"": ""img/a_en.png""}]},
            {""name"": ""b"", ""images"": [{""locale"": ""th"", ""url"": ""b_th.png""}]},
            {""name"": ""c"", ""images"": [{""locale"": ""th"", ""url"": ""c_th.png""}]}],
            ""dot_selected"": ""on.png"", ""dot_bg"": ""off.png""}";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and never
        /// reads files another test wrote.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Page counts handed to NoticeReady, in the order they were published.
        /// </summary>
        readonly List<uint> published = new List<uint>();

        public NoticeTests()
        {
            // Notice is static, so its pages would otherwise carry over from an earlier test. The
            // EventSystem gives the pop-up's clicks and drags one to go through.
            Notice.Clear();
            new GameObject("EventSystem", typeof(EventSystem));
            Notice.Notify.NoticeReady.Subscribe(published.Add);
        }

        string Write(string list)
        {
            // The "img" folder must exist before img/a_en.png is written. Every image gets the
            // same PNG bytes, so only a sprite's name tells the pages apart.
            Directory.CreateDirectory(Path.Combine(folder, "img"));
            foreach (string image in new[] { "a_th.png", "img/a_en.png", "b_th.png", "c_th.png", "on.png", "off.png" })
                File.WriteAllBytes(Path.Combine(folder, image), Png);
            File.WriteAllText(Path.Combine(folder, "list.json"), list);
            return new Uri(Path.Combine(folder, "list.json")).AbsoluteUri;
        }

        bool SetUp(string list = List)
        {
            // The flag is read only after Player.Settle, so a ready callback that arrives after
            // Setup returns still counts.
            bool ready = false;
            Notice.Setup(Write(list), () => ready = true);
            Player.Settle();
            return ready;
        }

        static string Show(string locale)
        {
            // The text stays when Show never calls back. A success reports null, so a missing
            // callback and a successful one fail differently.
            string error = "no callback";
            Notice.Show(locale, (string e) => error = e);
            Player.Settle();
            return error;
        }

        /// <summary>
        /// The tests compare this name with the image file names, such as "a_th.png".
        /// </summary>
        static string Sprite(string name) { return Player.Find(name).GetComponent<Image>().sprite.name; }

        /// <summary>The pages in the slider, left to right, with the one in the middle in brackets.</summary>
        static string Pages()
        {
            // Each page is an Image under "Rect", named with its page name before '#' ("a#0" gives
            // "a"). A page within 10 units of x = 0 counts as the middle one, so pages at -w, 0
            // and w named c#2, a#0 and b#1 give "c [a] b".
            IEnumerable<RectTransform> pages = Player.Find("Rect").GetComponentsInChildren<Image>().Select(i => (RectTransform)i.transform);
            return string.Join(" ", pages.OrderBy(p => p.anchoredPosition.x)
                .Select(p => Math.Abs(p.anchoredPosition.x) < 10 ? "[" + p.name.Split('#')[0] + "]" : p.name.Split('#')[0]));
        }

        static float[] Positions()
        {
            // Rounding to two decimals lets exact multiples of the width compare equal after float
            // arithmetic.
            return Player.Find("Rect").GetComponentsInChildren<Image>().Select(i => (float)Math.Round(((RectTransform)i.transform).anchoredPosition.x, 2)).OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Splitting "c [a] b" on both brackets gives "c ", "a" and " b", so the element at index 1
        /// is the middle name.
        /// </summary>
        static string Middle() { return Pages().Split('[', ']')[1]; }

        /// <summary>
        /// One mark per dot toggle, "x" when on, so "-x-" means the second page is selected. The
        /// list has three pages, hence three dots.
        /// </summary>
        static string Dots() { return string.Concat(new[] { "0", "1", "2" }.Select(d => Player.Find("DotRoot/" + d).GetComponent<Toggle>().isOn ? "x" : "-")); }

        [Fact]
        public void Setup_reads_the_list_publishes_the_count_and_names_the_pages()
        {
            Assert.True(SetUp());
            Assert.Equal(new uint[] { 3 }, published);
            Assert.Equal(new[] { "a", "b", "c" }, Notice.GetPagesName());
            Assert.True(Notice.IsShowReady());
        }

        [Fact]
        public void An_unreadable_list_leaves_notices_not_ready()
        {
            // The first list file exists but can't be parsed, and the second Setup names a file
            // that was never written. Neither may call back or publish.
            Assert.False(SetUp("not json"));
            Notice.Setup(new Uri(Path.Combine(folder, "missing.json")).AbsoluteUri, () => Assert.Fail("ready"));
            Player.Settle();
            Assert.False(Notice.IsReady());
            Assert.Empty(published);
        }

        [Fact]
        public void Show_opens_the_first_page_between_its_neighbours_with_a_dot_per_page()
        {
            // Before any setup, Show reports this error instead of opening.
            Assert.Equal("notices are not ready", Show("th"));
            SetUp();
            Assert.Null(Show("th"));
            // The first page sits in the middle with the last page on its left, which shows the
            // slider wrapping around.
            Assert.Equal("c [a] b", Pages());
            Assert.Equal("a_th.png", Sprite("a#0"));
            Assert.Equal("x--", Dots());
            // No dot template is left in the scene. Each dot's background and checkmark take the
            // dot_bg and dot_selected images.
            Assert.Null(Player.Find("TemplateDot"));
            Assert.Equal("off.png", Sprite("DotRoot/1/Background"));
            Assert.Equal("on.png", Sprite("DotRoot/1/Background/Checkmark"));
            // A second Show while the pop-up is open is refused, and the screen still lists a
            // single pop-up.
            Assert.Equal("a notice pop-up is already open", Show("th"));
            Assert.Single(Player.Screen().Split('\n'), line => line.StartsWith("NoticePopup"));
        }

        [Fact]
        public void Drags_past_a_twelfth_turn_the_page_with_wrap_around_and_shorter_ones_snap_back()
        {
            SetUp();
            Show("th");
            // A drag of -101 turns forward to b, while a drag of 99 falls short and snaps back to
            // b. Two drags of +300 then go b to a to c, wrapping. Each Wait(3) gives the page
            // movement time to finish.
            Player.Drag("ControlSlider", -101);
            Player.Wait(3);
            Assert.Equal("b", Middle());
            Assert.Equal("-x-", Dots());
            Player.Drag("ControlSlider", 99);
            Player.Wait(3);
            Assert.Equal("b", Middle());
            Player.Drag("ControlSlider", 300);
            Player.Wait(3);
            Player.Drag("ControlSlider", 300);
            Player.Wait(3);
            Assert.Equal("c", Middle());
            Assert.Equal("--x", Dots());
        }

        [Fact]
        public void Each_release_lands_the_pages_exactly_one_width_apart()
        {
            SetUp();
            Show("th");
            // A -5 drag snaps back to -w, 0, w. After a -300 drag turns to b, the three pages land
            // at -2w, -w and 0.
            float width = ((RectTransform)Player.Find("Rect").transform).rect.width;
            Player.Drag("ControlSlider", -5);
            Player.Wait(1);
            Assert.Equal(new[] { -width, 0, width }, Positions());
            Player.Drag("ControlSlider", -300);
            Player.Wait(3);
            Assert.Equal(new[] { -2 * width, -width, 0 }, Positions());
        }

        [Fact]
        public void A_dot_click_jumps_and_each_page_seen_is_marked_read()
        {
            SetUp();
            Show("th");
            // The click jumps straight from a to c. The read marks in PlayerPrefs are 1 for a and
            // c, the pages shown, and 0 for b, which was skipped.
            Player.Click("DotRoot/2");
            Player.Wait(3);
            Assert.Equal("c", Middle());
            Assert.Equal("--x", Dots());
            Assert.Equal((1, 0, 1), (PlayerPrefs.GetInt("notice_read_a"), PlayerPrefs.GetInt("notice_read_b"), PlayerPrefs.GetInt("notice_read_c")));
        }

        [Fact]
        public void Close_and_Clear_remove_the_pop_up_and_Clear_forgets_the_pages()
        {
            SetUp();
            Show("th");
            // After closing, Show("en") opens again. Page a takes its en image, while b has none
            // and keeps its th image. Clear then removes the open pop-up and forgets the pages, so
            // Show reports not ready again.
            Player.Click("CloseButton");
            Player.Settle();
            Assert.Null(Player.Find("NoticePopup(Clone)"));
            Assert.Null(Show("en"));
            Assert.Equal("a_en.png", Sprite("a#0"));
            Assert.Equal("b_th.png", Sprite("b#1"));
            Notice.Clear();
            Player.Settle();
            Assert.Null(Player.Find("NoticePopup(Clone)"));
            Assert.Equal("notices are not ready", Show("th"));
        }

        [Fact]
        public void RectRatioFitter_fits_the_ratio_in_a_wide_then_a_tall_parent()
        {
            // With ratio 2, the wide 1000x300 parent limits the height, giving 600x300. The tall
            // 400x1000 parent limits the width, giving 400x200. The callback gets the page once
            // from Setup and once from the frame after the parent changes.
            RectTransform parent = (RectTransform)new GameObject("Parent", typeof(RectTransform)).transform;
            parent.sizeDelta = new Vector2(1000, 300);
            GameObject page = new GameObject("Page", typeof(RectTransform));
            page.transform.SetParent(parent, false);
            List<GameObject> updates = new List<GameObject>();
            page.AddComponent<RectRatioFitter>().Setup(parent, 2, updates.Add);
            Assert.Equal(new Vector2(600, 300), ((RectTransform)page.transform).sizeDelta);
            parent.sizeDelta = new Vector2(400, 1000);
            Player.Frame();
            Assert.Equal(new Vector2(400, 200), ((RectTransform)page.transform).sizeDelta);
            Assert.Equal(new[] { page, page }, updates);
        }
    }
}
