/*
 * Static front for the notice system that passes loading, page queries and clearing on to
 * NoticeManager and keeps one shared NoticeNotify. Setup fills that notifier with the page names
 * and count once the manager is ready. Show then connects the slider so each page that settles in
 * the centre is marked as read through it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pritaza
{
    public static class Notice
    {
        public static NoticeNotify Notify { get; private set; } = new NoticeNotify();
        public static void Setup(string path, System.Action on_ready = null)
        {
            NoticeManager.Setup(path, () =>
            {
                // Page count read only after the manager is ready, so it reflects the loaded
                // pages.
                uint count = (uint)Count();

                Notify.Setup(GetPagesName());
                Notify.NoticeReady.SetValue(count);

                on_ready?.Invoke();
            });
        }

        public static void Show(string locale, System.Action on_complete = null, float ratio = 16 / 9f)
        {
            // Forwards to the string overload with the error text dropped, so the caller runs on
            // success and on failure alike.
            Show(locale, (string err) =>
            {
                on_complete?.Invoke();
            }, ratio);
        }

        public static void Show(string locale, System.Action<string> on_complete = null, float ratio = 16 / 9f)
        {
            NoticeManager.Show(locale, (string err, GameObject obj) =>
            {
                if (err == null)
                {
                    // The slider is looked up under the shown object; if none is found, the show
                    // still completes without read tracking.
                    ControlSlider control_slider = obj.GetComponentInChildren<ControlSlider>();
                    if (control_slider != null)
                    {
                        control_slider.Setup((string page_name) =>
                        {
                            Notify.DoRead(page_name);
                        }, ratio);
                    }
                } 
                // Runs whether or not err is null, after the slider is set up on success.
                on_complete?.Invoke(err);
            });
        }

        public static bool IsReady()
        {
            return NoticeManager.IsReady();
        }
        public static bool IsShowReady()
        {
            return NoticeManager.IsShowReady();
        }
        public static GameObject GetPage(int index)
        {
            return NoticeManager.GetPage(index);
        }
        public static int Count()
        {
            return NoticeManager.Count();
        }
        public static List<string> GetPagesName()
        {
            return NoticeManager.GetPagesName();
        }

        public static void Clear()
        {
            NoticeManager.Clear();
        }
    }
}
