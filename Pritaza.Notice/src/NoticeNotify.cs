using System.Collections.Generic;
using UnityEngine;

namespace Pritaza
{
    /// <summary>
    /// Tells subscribers how many notices are ready, and remembers in PlayerPrefs which pages were
    /// read.
    /// </summary>
    public class NoticeNotify
    {
        const string READ_KEY = "notice_read_";

        public NotificationValue<uint> NoticeReady { get; } = new NotificationValue<uint>();

        List<string> PagesName = new List<string>();

        public void Setup(List<string> pages_name)
        {
            PagesName = new List<string>(pages_name);
        }

        /// <summary>
        /// Marks a page read (notice_read_ plus its name set to 1); names Setup was not given are
        /// ignored.
        /// </summary>
        public void DoRead(string page_name)
        {
            if (!PagesName.Contains(page_name)) return;
            PlayerPrefs.SetInt(READ_KEY + page_name, 1);
        }
    }
}
